/*
 * Import plugin for .hpgl and .hgl files. ImportFile asks the host for a page, and in the callback
 * it reads the file with HpglReader, then normalizes sheets and layers.
 */
using CadMath2D;
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;

namespace ExchangeHpgl
{
	public class ImportHPGL : IImportPlugin
	{
		IImportPluginHost? mHost;
		public string Name => this.GetType().Name;

		public string DisplayName => "Import HPGL file";

		public void Initialize(IImportPluginHost host) => mHost = host;
		
		public SupportFileType GetSupportFileType()
			=> new SupportFileType("HPGL file", new string[] {"hpgl", "hgl" });

		public void ImportFile(string path )
		{
			// Initialize must have run first, because mHost is dereferenced here.
			mHost!.ImportPage( null , (CadPage page) =>
			{
				using var sr = new System.IO.StreamReader(path);
				var hr = new HpglReader(mHost);

				hr.Read(sr , true);
				sr.Close();

				mHost.NormalizeSheets(SheetsNormalizeMode.None);
				mHost.NormalizeLayers(LayersNormalizeMode.None);
				return true;
			});
			
		}

		public bool PreProcess(string path)
		{
			return true;
		}

		public void PostProcess(string path , bool isCompleted )
		{
		}
	}
}
