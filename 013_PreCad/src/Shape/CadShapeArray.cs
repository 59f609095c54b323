/*
 * Holds a list of shapes and combines their bounding rectangles, either from each shape's cached
 * extent or from its extent with extras. It also writes the whole list as one tagged serialized
 * body and reads it back.
 */
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using System.Collections.Generic;

namespace PreCad.Shape
{
	/// <summary>
	/// 図形配列
	/// </summary>
	public class CadShapeArray : List<CadShape>
	{
		public CadShapeArray()
		{
		}

		public CadShapeArray(IEnumerable<CadShape> collection)
			: base(collection)
		{

		}

		/// <summary>
		/// 図形配列から外接矩形を得る
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public CadRect GetExtent(DrawContext d)
		{
			CadRect r = new CadRect();

			if (Count > 0)
			{
				// The rectangle starts as a copy of the first shape's extent before the others are
				// spread into it. An empty array returns the new CadRect unchanged.
				r.Set(this[0].GetCachedExtent(d));
				for (int i = 0; i < Count; ++i)
				{
					r.Spread(this[i].GetCachedExtent(d));
				}
			}

			return r;
		}

		/// <summary>
		/// 外接矩形を返す
		/// </summary>
		/// <returns></returns>
		public CadRect GetExtentWithExtra(DrawContext d)
		{
			CadRect r = new CadRect();

			if (Count > 0)
			{
				r.Set(this[0].GetExtentWithExtra(d));
				for (int i = 0; i < Count; ++i)
				{
					r.Spread(this[i].GetExtentWithExtra(d));
				}
			}

			return r;
		}

		/// <summary>
		/// シリアライズ
		/// </summary>
		/// <param name="w"></param>
		internal void Write(ParSerializeWriter w, string tag, SerializeContext ctx)
		{
			w.WriteBody(tag, pw =>
			{
				pw.WriteList(this, (_, s) =>
				{
					s.Write(pw, ctx);
				});
			}, true, false);
		}

		/// <summary>
		/// デシリアライズ
		/// </summary>
		/// <param name="r"></param>
		internal void Read(ParSerializeReader r, SerializeContext ctx)
		{
			// 読込前にクリア
			Clear();
			// No fixed tags are registered, so every tag goes to the fallback, where the context
			// reads the shape and it is appended in file order.
			r.ReadTags(new Dictionary<string, System.Action<ParSerializeReader>>() { }, (a, tag) =>
			{
				return ctx.Read(a, tag, s => Add(s));
			});
		}
	}
}
