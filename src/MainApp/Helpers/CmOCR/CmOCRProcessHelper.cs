/*
 * Wraps the native entry points declared in CmOCRSDKHelper as static helpers that hand back bool
 * results or managed lists. Init must succeed before the other calls, and it resets every
 * preprocessing option to off. State lives in two places: the static isInit flag here, and the
 * native library itself, which keeps the preprocessing flags, the queue of files to recognize, the
 * result set of the last code recognition and the registered progress callback between calls. Text
 * recognition queues files, converts them to one output and then clears orientation detection.
 * Code recognition makes one native recognition call and then reads its results back by count and
 * index.
 */
using SoltaRix.Models.Navigation;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SoltaRix.Helpers.CmOCR
{
    /// <summary>
    /// cmOCRの初期化と識別するの処理を担う。
    /// </summary>
    class CmOCRProcessHelper
    {
        #region private field
        /// <summary>
        /// Becomes true only when Init succeeds or a caller sets IsInit.
        /// </summary>
        private static bool isInit;
        #endregion
        
        #region property
        /// <summary>
        /// The setter changes only the managed flag and makes no call into the native library.
        /// </summary>
        public static bool IsInit { get => isInit; set => isInit = value; }
        #endregion

        #region Init function
        /// <summary>
        /// 初期化処理。
        /// </summary>
        /// <returns></returns>
        static public bool Init()
        {
            // Zero means success, and only then are preprocessing settings applied and the flag
            // set; any other value returns false and leaves isInit as it was.
            int result = CmOCRSDKHelper.CmOCRSDK_Init();
            if (result == 0)
            {
                // Turns all five flags off and the threshold to 0, so recognition starts from a
                // known preprocessing state.
                CmOCRSDKHelper.CmOCRSDK_SetPreprocessingParameters(false, false, false, false, 0, false);
                isInit = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region UnInit Function
        /// <summary>
        /// UnInit
        /// </summary>
        /// <returns></returns>
        static public bool UnInit()
        {
            try
            {
                // Zero counts as success. Any exception from the native call, such as
                // DllNotFoundException when the library cannot be loaded, is caught and reported
                // as false.
                int result = CmOCRSDKHelper.CmOCRSDK_UnInit();
                if (result == 0)
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 認識にの方向を探す機能が設定された
        /// </summary>
        /// <param name="value"></param>
        static public void OpenOrientationInExport(bool value)
        {
            // All six preprocessing parameters are rewritten on each call, so only the orientation
            // flag follows value and the others return to false or 0, whatever they were before.
            CmOCRSDKHelper.CmOCRSDK_SetPreprocessingParameters(false, value, false, false, 0, false);
        }
        #region Recoginize Language

        /// <summary>
        /// 対応している言語を取得する。
        /// </summary>
        /// <param name="languages">languages</param>
        static public void GetLanguage(out List<IRISRecoginizeLanguageModel> languages)
        {
            languages = new List<IRISRecoginizeLanguageModel>();
            // The native side writes a 64-bit count. Its return code is not checked, so if the
            // count stays 0 the loop never runs and the list comes back empty.
            Int64 number = 0;
            int result = CmOCRSDKHelper.CmOCRSDK_GetLanguageCount(ref number);
            // Language indices start at 1: a count of 3 yields keys 1, 2 and 3.
            for (int i = 1; i <= number; i++)
            {
                // A StringBuilder filled with 256 NUL characters gives the native side a writable
                // buffer of at least 256 characters; the marshaller copies the text back up to its
                // terminating NUL.
                string indexLanguage = new string('\0', 256);
                StringBuilder str = new StringBuilder(indexLanguage);
                result = CmOCRSDKHelper.CmOCRSDK_GetLanguageName(i, str);
                indexLanguage = str.ToString();
                // Key holds the same 1-based index that was passed to CmOCRSDK_GetLanguageName.
                languages.Add(new IRISRecoginizeLanguageModel(i, indexLanguage));
            }
        }

        /// <summary>
        /// 画像の中に、文字の方向を修正する。
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="languageName"></param>
        /// <returns></returns>
        public static bool DetectOrientation(string src,string dst,string languageName)
        {
            int result=CmOCRSDKHelper.CmOCRSDK_DetectOrientation(src, dst, languageName);
            // Zero or a negative code counts as success, so 0 returns true and 1 returns false.
            return result <= 0;
        }
        #endregion

        public static bool SetPdfParameter(int type,int count)
        {
            // Type 2 reaches the native side as 1, so the library gets 1 for both 1 and 2. The
            // method returns true whatever the native call returns.
            if (type == 2)
            {
                type = 1;
            }
            CmOCRSDKHelper.CmOCRSDK_SetPdfParameter(type,count);
            return true;

        }
        #region Process OCR
        /// <summary>
        /// 画像を識別するの実施する。 
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="dstPath"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        static public bool ProcessOCR(List<string> srcPath, string dstPath, string language)
        {
            int result = -99;
            // Paths are queued in list order and the return codes are ignored; the queue is held
            // by the native library until ConvertToFile runs.
            foreach(var i in srcPath)
            {
                CmOCRSDKHelper.CmOCRSDK_AddFileToRecognizeList(i);
            }
            // Recognizes every queued file with the named language and writes the output to
            // dstPath.
            result = CmOCRSDKHelper.CmOCRSDK_ConvertToFile(dstPath, language);
            // Turns orientation detection off after each conversion, which also resets the other
            // preprocessing flags, so a caller that wants orientation must call
            // OpenOrientationInExport(true) again before the next run.
            OpenOrientationInExport(false);
            while(result == -99)
            {
                Thread.Sleep(500);
            }
            return result <= 0;
        }
        #endregion
        
        #region CodeRecognize


        /// <summary>
        /// コードの識別する。
        /// </summary>
        /// <param name="src">画像のパス</param>
        /// <param name="codeType">障害区切る種類</param>
        /// <param name="recognizationType">最初のコードだけを識別処理する。</param>
        /// <returns></returns>
        public static List<string> CodeRecognize(string src,int codeType ,int recognizationType)
        {
            List<string> results = new List<string>();
            // Only codeType 0 selects barcodes; any other value selects QR codes.
            if (codeType == 0)
            {
                results = BarCodeRecognize(src);
            }
            else
            {
                results = QRCodeRecognize(src);
            }

            // Only recognizationType 1 trims the list to its first entry; any other value keeps
            // all results, and an empty list stays empty.
            if (recognizationType == 1)
            {
                if (results.Count > 1)
                {
                    List<string> list1stResult = new List<string>();
                    list1stResult.Add(results[0]);
                    results = list1stResult;
                }
            }
            return results;

        }

        /// <summary>
        /// バーコードを識別する。
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static List<string> BarCodeRecognize(string src)
        {
            // Index 0 and a 256-character buffer go to CmOCRSDK_RecBarcode, but the returned list
            // is built from the native result set read afterwards, not from this buffer.
            string barCode = new string('\0', 256);
            StringBuilder strBarCodeText = new StringBuilder(barCode);
            int result = CmOCRSDKHelper.CmOCRSDK_RecBarcode(0, src, strBarCodeText, 256);
            List<string> results = new List<string>();
            // The count is read after recognition because the native side holds the results of the
            // most recent recognition call.
            int count = CmOCRSDKHelper.CmOCRSDK_GetBarcodeInfoCount();
            for (int i = 0; i < count; i++)
            {
                string barcodeInfo = new string('\0', 256);
                StringBuilder strBarcode = new StringBuilder(barcodeInfo);
                int initLength = 256;
                System.Runtime.InteropServices.Marshal.AllocHGlobal(initLength);
                // Each entry is read into a fresh 256-character buffer, and 256 is passed as its
                // capacity.
                result = CmOCRSDKHelper.CmOCRSDK_GetBarcodeInfo(i, strBarcode, 256);
                results.Add(strBarcode.ToString());
            }
            return results;
        }
        /// <summary>
        /// QRコードを識別する。
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static List<string> QRCodeRecognize(string src)
        {
            string qrCode = new string('\0', 256);
            StringBuilder strQRCode = new StringBuilder(qrCode);
            // Passes index 1, where barcodes pass 0. QR results are read back through the same
            // count and info calls that barcode results use.
            int result = CmOCRSDKHelper.CmOCRSDK_RecQuickMark(1, src, strQRCode, 256);
            List<string> results = new List<string>();
            int count = CmOCRSDKHelper.CmOCRSDK_GetBarcodeInfoCount();
            for (int i = 0; i < count; i++)
            {
                string barcodeInfo = new string('\0', 256);
                StringBuilder strBarcode = new StringBuilder(barcodeInfo);
                result = CmOCRSDKHelper.CmOCRSDK_GetBarcodeInfo(i, strBarcode, 256);
                results.Add(strBarcode.ToString());
            }
            return results;
          }
        #endregion


        #region Callback Function

        /// <summary>
        /// The native side keeps only a function pointer, so the caller must keep the delegate
        /// referenced for as long as callbacks can arrive, or the garbage collector may reclaim it.
        /// </summary>
        public static void GetProcessProgress(ProgressCallBack fun)
        {
            CmOCRSDKHelper.CmOCRSDK_RegProgressBarCallBack(fun);
        }

        /// <summary>
        /// ポーショングラフの更新する。
        /// </summary>
        /// <param name="fun"></param>
        public static void GetOldProcessProgress(OldProgressCallBack fun)
        {
            // Registers a three-argument callback through the same native export used for the
            // four-argument one; the same rule about keeping the delegate referenced applies.
            CmOCRSDKHelper.CmOCRSDK_RegProgressBarCallBack(fun);
        }

        /// <summary>
        /// 認識を止める
        /// </summary>
        /// <returns></returns>
        public static bool StopProcess()
        {
            // As with the other calls, zero or a negative code means success.
            int result = CmOCRSDKHelper.CmOCRSDK_CancelProcess();
            return result <= 0;
        }
        #endregion
    }
}
