/*
 * Keeps one shared list of document readers and chooses the reader for a file by its extension.
 * The first GetInstance call builds the instance with the archive reader registered, and AddReader
 * appends more readers later. Both the lookup and the dialog filter text walk this list in
 * registration order.
 */
namespace PreCad.Document;

internal class DocumentReaderManager
{
    private static DocumentReaderManager? mManager;

    public void AddReader(IDocumentReader reader)
    {
        mList.Add(reader);
    }

    public IEnumerable<IDocumentReader> Readers => mList;

    /// <summary>
    /// The first reader in registration order with a matching extension wins. Extensions are stored
    /// without the dot, so "abc" matches "x.ABC" because the comparison ignores case.
    /// </summary>
    public IDocumentReader? GetReader(string path)
    {
        var ext = System.IO.Path.GetExtension(path);
        foreach (var x in Readers)
        {
            foreach (var sx in x.GetSupportFileType().Extensions)
            {
                if (ext.Equals("." + sx, StringComparison.OrdinalIgnoreCase)) return x;
            }
        }
        return null;
    }

    /// <summary>
    /// Emits one name|patterns pair per reader, so extensions {a, b} give "Name|*.a;*.b|", and then
    /// ends with the catch-all pair. ext[0] is read unconditionally, so each reader must list at
    /// least one extension.
    /// </summary>
    public string GetFilterString()
    {
        var s = "";
        foreach (var x in mList)
        {
            var ext = x.GetSupportFileType().Extensions;
            var es = "*." + ext[0];
            for (int i = 1; i < ext.Length; i++)
            {
                es += ";*." + ext[i];
            }
            s += x.GetSupportFileType().Name + "|" + es + "|";
        }
        s += "All files (*.*)|*.*";
        return s;
    }

    public bool IsAcceptable(string path)
    {
        return GetReader(path) != null;
    }

    public static DocumentReaderManager GetInstance()
    {
        if (mManager == null)
        {
            mManager = new DocumentReaderManager();
            mManager.AddReader(new Serialize.PreCadArchiveReader());
        }
        return mManager;
    }

    ///////////////////////////////////////////////////////////////////////////////
    // local members
    ///////////////////////////////////////////////////////////////////////////////

    private readonly List<IDocumentReader> mList = new();

}
