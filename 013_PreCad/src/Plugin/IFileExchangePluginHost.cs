using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;

// プラグイン側から、FileExchangeプラグインの操作に必要なプログラム本体の機能群を定義しています。
// ここに記載された機能群以外に、プログラム内の情報にアクセスする場合は、プラグインのバージョンを上げて、機能を追加してください。
// このファイルのインターフェースオブジェクトは、プログラム側でプラグインのメソッドを呼び出すときに引数で渡されます。
// このインターフェースオブジェクトを他のメソッドやクラスフィールド内に保存しておいて、後で別のメソッドから同じインターフェースオブジェクトを使わないでください。
// 前回のプラグインのメソッドから渡されたインターフェースオブジェクトに対して機能要求した場合、プログラムの状態により正しく機能が動作しないことがあります。

namespace PreCad.Plugin
{
    /// <summary>
    /// As with the copy/paste host, use this object only during the call it was passed to.
    /// </summary>
    public interface IFileExchangePluginHost : IPluginHost
    {
        //--------- まとめファイルのリード/ライトで使用するもの ---------
        /// <summary>出力対象の図面のシート一覧</summary>
        public IList<Sheet> Sheets { get; }

        /// <summary>出力対象の図面のレイヤー一覧</summary>
        public IList<CadLayer> Layers { get; }

        /// <summary>ページ読み込み</summary>
        /// <param name="title"></param>
        /// <param name="func"></param>
        public void ImportPage(string title, Func<CadPage, bool> func);

        /// <summary>使用されていないレイヤー名を作成</summary>
        /// <returns></returns>
        public string GetNewLayerName();

        /// <summary>使用されていないシート名を作成</summary>
        /// <returns></returns>
        public string GetNewSheetName();

        /// <summary>図形を書くシート生成</summary>
        /// <returns></returns>
        public Sheet CreateNewSheet();

        /// <summary>図形を書くレイヤー生成</summary>
        /// <returns></returns>
        public CadLayer CreateNewLayer();

        /// <summary>図形を描画するシートを選択</summary>
        /// <param name="sheet"></param>
        public void SetCurrentSheet(Sheet sheet);

        /// <summary>図形を描画するレイヤーを選択</summary>
        /// <param name="layer"></param>
        public void SetCurrentLayer(CadLayer layer);

        /// <summary>シートの整理</summary>
        /// <param name="mode"></param>
        public void NormalizeSheets(SheetsNormalizeMode mode);

        /// <summary>レイヤーの整理</summary>
        /// <param name="mode"></param>
        public void NormalizeLayers(LayersNormalizeMode mode);

        /// <summary>用紙サイズを設定する</summary>
        /// <param name="size"></param>
        /// <param name="forceStockPaperSize"></param>
        public void SetPaperSize(CadSize size, bool forceStockPaperSize);

        /// <summary>図形をシートのレイヤーに追加する</summary>
        /// <param name="sheet"></param>
        /// <param name="layer"></param>
        /// <param name="shape"></param>
        public void AddShape(Sheet sheet, CadLayer layer, CadShape shape);

        /// <summary>シートのレイヤーの描画コンテキストを取得する</summary>
        /// <param name="sheet"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public DrawContext GetDrawContext(Sheet sheet, CadLayer layer);

        /// <summary>ページを列挙する</summary>
        /// <param name="f">列挙=>関数</param>
        /// <returns></returns>
        public bool EnumPage(Func<CadPage, int, bool> f);

        /// <summary>レイヤーを列挙する</summary>
        /// <param name="topToBottom"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public bool EnumLayer(bool topToBottom, Func<CadLayer, bool> f);

        /// <summary>シートを列挙する</summary>
        /// <param name="topToBottom"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public bool EnumSheet(bool topToBottom, Func<Sheet, bool> f);

        /// <summary>図形シェイプのリストを収得する</summary>
        /// <param name="sheet"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public IList<CadShape> GetShapes(Sheet sheet, CadLayer layer);
    }
}
