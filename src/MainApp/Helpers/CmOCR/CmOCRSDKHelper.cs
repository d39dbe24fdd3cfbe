/*
 * Declares the P/Invoke bindings for the native OCR library, loaded from the relative path
 * rg\CmOCRSDK_IRIS.dll with the cdecl calling convention. No CharSet is given, so string
 * parameters are marshalled as ANSI by default. StringBuilder parameters act as writable output
 * buffers, and their pre-set capacity bounds how much text the native side can return. Most entry
 * points return an int status code, which CmOCRProcessHelper reads as success when it is zero, or
 * when it is zero or below, depending on the call. The native library keeps its own state across
 * calls, such as preprocessing flags, the queue of files to recognize and the last code results.
 */
using System;
using System.Text;

namespace SoltaRix.Helpers.CmOCR
{
    /// <summary>
    /// Progress callback with four arguments, the last being a thread index. Its bool return value
    /// is marshalled as a 4-byte Win32 BOOL by default. The meaning of the returned value and of
    /// each argument is defined by the native library, which calls this delegate while it
    /// processes.
    /// </summary>
    public delegate bool ProgressCallBack(Int32 Pos, Int32 Page, Int32 State, Int32 nThreadIndex);

    /// <summary>
    /// Same callback without the thread index. CmOCRSDK_RegProgressBarCallBack is overloaded for
    /// each delegate type, and both overloads bind the same native export. The native side receives
    /// a plain function pointer either way, so whichever shape it calls back with must match the
    /// delegate that was registered.
    /// </summary>
    public delegate bool OldProgressCallBack(Int32 Pos, Int32 Page, Int32 State);
    /// <summary>
    /// All members are static extern bindings with no managed logic. Parameters passed by ref are
    /// written by the native side: bool values are marshalled as 4-byte BOOL, and the language
    /// count is 64-bit while the file type count is a 32-bit int. GetPreprocessingParameters and
    /// SetPreprocessingParameters take the same six values in the same order, so values read from
    /// one can be passed straight back to the other.
    /// </summary>
    public static class CmOCRSDKHelper
    {
        //ディレクトリパス
        private const string OCRSDK_DLL_PATH = @"../cs\rg\CmOCRSDK_IRIS.dll";
        
        /// <summary>
        /// ネイティブメソッド
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_Init();

        /// <summary>
        /// CmOCRSDK_UnInit
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_UnInit();

        /// <summary>
        /// CmOCRSDK_GetLanguageCount
        /// </summary>
        /// <param name="count">count</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetLanguageCount(ref Int64 count);

        /// <summary>
        /// CmOCRSDK_GetLanguageName
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="clanguage">文字列</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetLanguageName(int index,StringBuilder clanguage);

        /// <summary>
        /// CmOCRSDK_GetFileTypeCount
        /// </summary>
        /// <param name="count">数</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetFileTypeCount(ref int count);

        /// <summary>
        /// CmOCRSDK_GetFileTypeName
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="cfileType">ファイルタイプ名</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetFileTypeName(int index, StringBuilder cfileType);

        /// <summary>
        /// CmOCRSDK_AddFileToRecognizeList
        /// </summary>
        /// <param name="filePath">ファイル名</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_AddFileToRecognizeList(string filePath);

        /// <summary>
        /// 画像を指定したパスに変換する。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="language"> 識別する言語の名前</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_ConvertToFile(string filePath,string language);

        /// <summary>
        /// 文字列の方向を認識する。
        /// </summary>
        /// <param name="srcfilePath">取り込む画像のパス</param>
        /// <param name="desfilePath">出力画像のパス</param>
        /// <param name="language">言語</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_DetectOrientation(string srcfilePath, string desfilePath, string language);


        /// <summary>
        /// Without an EntryPoint setting, each binding uses the method name as the native export
        /// name. That is why this name, and the names of all the other methods here, must stay
        /// exactly as they are spelled in the library's exports, or the call fails when it tries to
        /// resolve the entry point.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_IsProgressBarAvailabel(ref bool availabel);

        /// <summary>
        ///  RegProgressBarCallBack
        ///  ポーショングラフの更新する。。
        /// </summary>
        /// <param name="callbackFun"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll",CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_RegProgressBarCallBack(ProgressCallBack callbackFun);


        /// <summary>
        ///  RegProgressBarCallBack
        ///  ポーショングラフの更新する。。
        /// </summary>
        /// <param name="callbackFun"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll",CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_RegProgressBarCallBack(OldProgressCallBack callbackFun);


        /// <summary>
        /// CmOCRSDK_CancelProcess
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_CancelProcess();
        /// <summary>
        /// バーコードを識別する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="srcfilePath"></param>
        /// <param name="strText"></param>
        /// <param name="strTextLen"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_RecBarcode(int index, string srcfilePath, StringBuilder strText, int strTextLen);

        /// <summary>
        /// 識別した情報の数を取得する。
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetBarcodeInfoCount();

        /// <summary>
        /// 識別した情報を取得する。
        /// </summary>
        /// <param name="index"></param>
        /// <param name="strText"></param>
        /// <param name="strTextLen"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetBarcodeInfo(int index, StringBuilder strText, int strTextLen);

        /// <summary>
        /// QRコードを識別する。
        /// </summary>
        /// <param name="index"></param>
        /// <param name="srcfilePath"></param>
        /// <param name="strText"></param>
        /// <param name="strTextLen"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_RecQuickMark(int index, string srcfilePath, StringBuilder strText, int strTextLen);

        /// <summary>
        /// 画像の前処理のパラメータを取得する。
        /// </summary>
        /// <param name="bDeskew"></param>
        /// <param name="bDetectTextOrientation"></param>
        /// <param name="bSmoothColorImage"></param>
        /// <param name="bUseFixedThreshold"></param>
        /// <param name="ucThreshold"></param>
        /// <param name="bPerspectiveCorrection"></param>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_GetPreprocessingParameters(ref bool bDeskew,
                                                                     ref bool bDetectTextOrientation,
                                                                     ref bool bSmoothColorImage,
                                                                     ref bool bUseFixedThreshold,
                                                                     ref int ucThreshold,
                                                                     ref bool bPerspectiveCorrection);
        /// <summary>
        /// 画像の前処理のパラメータを設定する。
        /// </summary>
        /// <param name="bDeskew"></param>
        /// <param name="bDetectTextOrientation"></param>
        /// <param name="bSmoothColorImage"></param>
        /// <param name="bUseFixedThreshold"></param>
        /// <param name="ucThreshold"></param>
        /// <param name="bPerspectiveCorrection"></param>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_SetPreprocessingParameters(bool bDeskew,
                                                                     bool bDetectTextOrientation,                                                                    
                                                                     bool bSmoothColorImage ,
                                                                     bool bUseFixedThreshold,
                                                                     int ucThreshold,
                                                                     bool bPerspectiveCorrection );
        /// <summary>
        /// pdfパラメータを設定する。
        /// </summary>
        /// <param name="type"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("rg\\CmOCRSDK_IRIS.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int CmOCRSDK_SetPdfParameter(int type,
                                                          int count);
    }
}
