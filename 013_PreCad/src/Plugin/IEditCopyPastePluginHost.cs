using CadMath2D;
using PreCad.Document;
using PreCad.Setting;
using PreCad.Shape;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

// プラグイン側から、EditCopyPasteプラグインの操作に必要なプログラム本体の機能群を定義しています。
// ここに記載された機能群以外に、プログラム内の情報にアクセスする場合は、プラグインのバージョンを上げて、機能を追加してください。
// このファイルのインターフェースオブジェクトは、プログラム側でプラグインのメソッドを呼び出すときに引数で渡されます。
// このインターフェースオブジェクトを他のメソッドやクラスフィールド内に保存しておいて、後で別のメソッドから同じインターフェースオブジェクトを使わないでください。
// 前回のプラグインのメソッドから渡されたインターフェースオブジェクトに対して機能要求した場合、プログラムの状態により正しく機能が動作しないことがあります。

namespace PreCad.Plugin
{
    /// <summary>
    /// The host passes this object into each plugin call; use it only during that call and do not
    /// keep it for later calls.
    /// </summary>
    public interface IEditCopyPastePluginHost
    {
        //--------------------- プロパティ群 ---------------------
        public DrawContext DrawContext { get; }
        /// <summary>
        /// Size of the paper used by the paper/document coordinate conversions below.
        /// </summary>
        public PaperSize PaperSize { get; }            // 用紙サイズ
        public Window MainWindow { get; }              // メインWindow

        /// <summary>
        /// The layer currently selected for editing.
        /// </summary>
        public CadLayer CurrentLayer { get; }    // 編集選択されたレイヤー
        public Sheet CurrentSheet { get; }

        /// <summary>
        /// Read-only view, so layers are added through AddLayer rather than by changing this list.
        /// </summary>
        public IReadOnlyList<CadLayer> Layers { get; }      // レイヤー一覧

        //--------- UI関係 ---------
        //task015 ここから
        /// <summary>ダイアログを開く</summary>
        /// <param name="w">開くWindow(ここで指定したオブジェクトに、親子関係が設定されます)</param>
        /// <returns></returns>
        public bool OpenDialog(Window w);
        //task015 ここまで

        //--------------------- メソッド群 ---------------------
        //--------- メタファイル生成/ビットマップ生成 ---------
        /// <summary>
        /// メタファイルを生成する
        /// </summary>
        /// <param name="layerShapesMap">生成に使用する図形データ</param>
        /// <param name="bounds">ドキュメント座標での出力範囲</param>
        /// <param name="emfType">生成するメタファイルの種類</param>
        /// <returns></returns>
        public Metafile CreateMetaFile(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds, EmfType emfType);

        /// <summary>
        /// ビットマップを生成する
        /// </summary>
        /// <param name="layerShapesMap">生成に使用する図形データ</param>
        /// <param name="bounds">ドキュメント座標での出力範囲</param>
        /// <param name="bgColor">出力でのw背景色</param>
        /// <param name="useAlpha">透過ビットマップフォーマットの場合はtrue</param>
        /// <param name="dpi">解像度</param>
        /// <param name="smoothing">文字描画にSmoothXを使う場合はtrue</param>
        /// <returns></returns>
        public Bitmap CreateBitmap(Dictionary<CadLayer, List<CadShape>> layerShapesMap, CadRect bounds, Color bgColor, bool useAlpha, int dpi, bool smoothing);
        //--------- ドキュメント座標と用紙座標の変換 ---------
        //task006 ここから

        /// <summary>ドキュメント座標on用紙座標に変換</summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double DocToPaper(double x, bool enableUnit = true);

        /// <summary>図面座標⇒用紙座標に変換</summary>
        /// <param name="p">図面座標</param>
        /// <returns>用紙座標</returns>
        public CadPoint DocToPaper(CadPoint p, bool enableUnit = true);

        /// <summary>ドキュメント座標on用紙座標に変換</summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double PaperToDoc(double x, bool enableUnit = true);

        /// <summary>用紙座標⇒図面座標に変換</summary>
        /// <param name="p">用紙座標</param>
        /// <returns>図面座標</returns>
        public CadPoint PaperToDoc(CadPoint p, bool enableUnit = true);
        //task006 ここまで

        //--------- 属性、設定の変更 ---------
        /// <summary>図形シェイプの属性を更新</summary>
        /// <param name="shape">図形シェイプ</param>
        public void ApplyAttributes(CadShape shape, params int[] attrs);

        /// <summary>図形属性を取得する</summary>
        /// <param name="id">属性ID</param>
        /// <returns>属性値</returns>
        public object GetShapeAttribute(int id);

        /// <summary>レイヤー名が使用可能かチェックします。</summary>
        /// <param name="name">レイヤー名</param>
        /// <returns>使用可能ならtrue</returns>
        public bool IsNewLayerNameValid(string name);

        //task006 ここから
        /// <summary>ドキュメントに新規レイヤーを作成する(表示状態などはデフォルト値で作成されます)</summary>
        /// <param name="name"></param>
        public CadLayer CreateNewLayer(string name = null);

        /// <summary>レイヤーをドキュメントに追加、並べ替え</summary>
        /// <param name="layer"></param>
        /// <param name="changeCurrent"></param>
        public void AddLayer(CadLayer layer, bool changeCurrent);
        //task006 ここまで

        //--------------------- プラグイン設定などの保存機能 ---------------------
        /// <summary>設定ファイルを保管するフォルダーのパスを収得</summary>
        /// <returns></returns>
        public string GetModuleSettingFolder();

        /// <summary>プラグインモジュールの設定を収得</summary>
        /// <returns></returns>
        public ModuleSetting GetModuleSetting();
    }
}
