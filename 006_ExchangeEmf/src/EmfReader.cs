using CadMath2D;
using EmfHelper;
using PreCad.Shape;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using PreCad.Document;

namespace ExchangeEmf;

/// <summary>
/// Emf読み込みクラス
/// </summary>
internal partial class EmfReader
{
    /// <summary>
    /// コンストラクタ
    /// 
    /// </summary>
    public EmfReader()
    {
        this.PaperOffsetX = 0.0;
        this.PaperOffsetY = 0.0;

    }
    /// <summary>
    /// Shape
    /// </summary>
    public List<CadShape> Shapes
    {
        get
        {
            return mShapes;
        }
    }
    /// <summary>
    /// X座標のオフセット
    /// </summary>
    public double PaperOffsetX
    {
        get;
        set;
    }
    /// <summary>
    /// Y座標のオフセット
    /// </summary>
    public double PaperOffsetY
    {
        get;
        set;
    }
    /// <summary>
    /// Emfファイルを読み込みCadシェイプオブジェクトを生成する
    /// </summary>
    /// <param name="path"></param>
    public void Read(string path)
    {
        using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        ReadFromStream(fs);
    }
    /// <summary>
    /// Emfデータを読み込む
    /// </summary>
    /// <param name="stream"></param>
    public void ReadFromStream(Stream stream)
    {
        EnhMetafileHeader emh;
        // Disposing the BinaryReader also closes the stream it wraps, so the records after the
        // header are read here too.
        using (BinaryReader br = new BinaryReader(stream))
        {
            //EnhMetafileHeaderを受け取る
            emh = EnhMetafileHeader.ReceiveFromFile(br);
            this.mEmfBuf = ReadRecordBytes(br, emh);
        }
        //Rulerとなる矩形を出す
        // szlMillimeters is the reference device's size in whole millimetres.
        this.mWidth = emh.szlMillimeters.cx;
        this.mHeight = emh.szlMillimeters.cy;
        //LogicalPointがMillimeter,PageSizeがDevicePixelなので
        //Dpmを求める
        this.mDpm_X = emh.szlDevice.cx / this.mWidth;
        this.mDpm_Y = emh.szlDevice.cy / this.mHeight;

        //外周サイズを取得
        this.mFrameRect = new CadRect(
            PixelConvertX(emh.rclFrame.Left), PixelConvertY(emh.rclFrame.Top),
            PixelConvertX(emh.rclFrame.Right), PixelConvertY(emh.rclFrame.Bottom));
        //MetaFileからEmfFileを生成する
        Metafile emfFile;
        using (MemoryStream ms = new MemoryStream())
        {
            var bw = new BinaryWriter(ms);
            emh.Send(bw);
            // The header and the records after it make the file again.
            this.mEmfSize = this.mEmfBuf.Length;
            ms.Write(mEmfBuf, 0, mEmfSize);
            ms.Seek(0, SeekOrigin.Begin);
            emfFile = (Metafile)Metafile.FromStream(ms);
        }

        //MetaFileを解析しCadデータを作成
        mShapes.Clear();
        mGraphicsStack.Clear();
        mObjects.Clear();
        // A starting state always sits on the stack so records that read the top never find it
        // empty.
        mGraphicsStack.Push(new GraphicsState());
        // GDI+ has read the file above; libgdiplus does not implement its record enumeration
        // (Graphics.EnumerateMetafile), so each record is handed to OnFrame in file order from the
        // file's bytes. The shapes get their layer where they are added (AddShape, a paste).
        emfFile.Dispose();
        EnumerateRecords(OnFrame);
    }

    double PixelConvertX(int val)
    {
        return val / this.mDpm_X;
    }
    double PixelConvertY(int val)
    {
        // Y is flipped and moved up by the height, so pixel 0 maps to mHeight and the bottom edge
        // maps to 0.
        return -val / this.mDpm_Y+this.mHeight;
    }

    /// <summary>
    /// Frame時の処理
    /// </summary>
    /// <param name="recordType"></param>
    /// <param name="flags"></param>
    /// <param name="dataSize"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    private bool OnFrame(EmfPlusRecordType recordType,PixelOffsetMode flags,int dataSize, ReadOnlySpan<byte> data)
    {
        Debug.WriteLine("{0},{1}", recordType.ToString(), flags.ToString());
        // Record types with no entry in RecordMap are skipped.
        if (this.RecordMap.ContainsKey(recordType))
        {
            var func = this.RecordMap[recordType];
            func(dataSize, data);
        }
        // Always returning true lets enumeration go on to the end of the file.
        return true;
    }

}
