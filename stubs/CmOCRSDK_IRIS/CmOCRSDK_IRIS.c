/*
 * CmOCRSDK_IRIS.dll の代わり (stand-in)。
 * ベンダーのネイティブライブラリは入手できないため、CmOCRProcessHelper が呼ぶ関数だけを
 * CmOCRSDKHelper の DllImport と同じ形で公開し、実際の処理は Tesseract・Leptonica・ZBar に渡す。
 * Mono は App.config の dllmap でこの libCmOCRSDK_IRIS.so を読み込む。
 * 戻り値は 0 が成功、正の値が失敗。
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <tesseract/capi.h>
#include <leptonica/allheaders.h>
#include <zbar.h>

/* 失敗の種類 */
enum
{
    CMOCR_OK = 0,
    CMOCR_NOT_INITIALIZED = 1,
    CMOCR_INVALID_ARGUMENT = 2,
    CMOCR_READ_FAILED = 3,
    CMOCR_LANGUAGE_FAILED = 4,
    CMOCR_WRITE_FAILED = 5,
    CMOCR_CANCELLED = 6,
    CMOCR_EMPTY_LIST = 7,
};

/* ProgressCallBack・OldProgressCallBack の両方をこの形で呼ぶ (cdecl なので余る引数は無視される) */
typedef int (*ProgressCallBack)(int pos, int page, int state, int threadIndex);

static TessBaseAPI *engine;            /* 文字認識のエンジン */
static TessBaseAPI *orientationEngine; /* 方向検出のエンジン (osd) */
static char **recognizeList;           /* 認識する画像のパス */
static int recognizeCount;
static int detectTextOrientation;      /* 認識の前にページの向きを直すか */
static int pdfType;                    /* 0: 画像と文字、1: 文字だけ */
static int pdfCount;                   /* 意味は不明のまま保持する */
static ProgressCallBack progressCallBack;
static volatile int cancelRequested;
static struct CodeInfo *barcodeInfo;  /* 前回識別したコード (上から順) */
static int barcodeCount;

/* ---- Init ---- */

int CmOCRSDK_Init(void)
{
    if (engine == NULL)
    {
        engine = TessBaseAPICreate();
    }
    return TessBaseAPIInit3(engine, NULL, NULL) == 0 ? CMOCR_OK : CMOCR_LANGUAGE_FAILED;
}

int CmOCRSDK_UnInit(void)
{
    if (engine == NULL)
    {
        return CMOCR_NOT_INITIALIZED;
    }
    TessBaseAPIDelete(engine);
    engine = NULL;
    if (orientationEngine != NULL)
    {
        TessBaseAPIDelete(orientationEngine);
        orientationEngine = NULL;
    }
    return CMOCR_OK;
}

/* bDetectTextOrientation だけを使う。ほかの前処理は行わない。 */
int CmOCRSDK_SetPreprocessingParameters(int bDeskew, int bDetectTextOrientation, int bSmoothColorImage,
                                        int bUseFixedThreshold, int ucThreshold, int bPerspectiveCorrection)
{
    detectTextOrientation = bDetectTextOrientation;
    return CMOCR_OK;
}

int CmOCRSDK_SetPdfParameter(int type, int count)
{
    pdfType = type;
    pdfCount = count;
    return CMOCR_OK;
}

/* ---- Language ---- */

/* osd を除いた認識言語を数え、index 番目 (1 から) の名前を name に写す。 */
static int64_t listLanguages(int64_t index, char *name)
{
    char **names = TessBaseAPIGetAvailableLanguagesAsVector(engine);
    int64_t count = 0;
    for (int i = 0; names != NULL && names[i] != NULL; i++)
    {
        if (strcmp(names[i], "osd") != 0 && ++count == index)
        {
            strcpy(name, names[i]);
        }
    }
    TessDeleteTextArray(names);
    return count;
}

int CmOCRSDK_GetLanguageCount(int64_t *count)
{
    if (engine == NULL)
    {
        return CMOCR_NOT_INITIALIZED;
    }
    *count = listLanguages(0, NULL);
    return CMOCR_OK;
}

int CmOCRSDK_GetLanguageName(int index, char *language)
{
    if (engine == NULL)
    {
        return CMOCR_NOT_INITIALIZED;
    }
    return index >= 1 && listLanguages(index, language) >= index ? CMOCR_OK : CMOCR_INVALID_ARGUMENT;
}

/* ---- Orientation ---- */

/* ページの向きを検出し、正立させた画像を返す。osd が使えなければ NULL。 */
static PIX *uprightPix(PIX *pix)
{
    int orientation = 0;
    if (orientationEngine == NULL)
    {
        orientationEngine = TessBaseAPICreate();
        if (TessBaseAPIInit3(orientationEngine, NULL, "osd") != 0)
        {
            TessBaseAPIDelete(orientationEngine);
            orientationEngine = NULL;
            return NULL;
        }
        TessBaseAPISetPageSegMode(orientationEngine, PSM_OSD_ONLY);
    }
    TessBaseAPISetImage2(orientationEngine, pix);
    if (!TessBaseAPIDetectOrientationScript(orientationEngine, &orientation, NULL, NULL, NULL))
    {
        orientation = 0;
    }
    /* orientation は右回りに回っている角度なので、その分を戻す */
    return pixRotateOrth(pix, (360 - orientation) / 90 % 4);
}

/* 言語は使わない (向きは osd で検出する)。 */
int CmOCRSDK_DetectOrientation(const char *srcfilePath, const char *desfilePath, const char *language)
{
    if (srcfilePath == NULL || desfilePath == NULL)
    {
        return CMOCR_INVALID_ARGUMENT;
    }
    PIX *pix = pixRead(srcfilePath);
    if (pix == NULL)
    {
        return CMOCR_READ_FAILED;
    }
    PIX *upright = uprightPix(pix);
    int result = upright == NULL ? CMOCR_LANGUAGE_FAILED
               : pixWrite(desfilePath, upright, getImpliedFileFormat(desfilePath)) == 0 ? CMOCR_OK : CMOCR_WRITE_FAILED;
    pixDestroy(&upright);
    pixDestroy(&pix);
    return result;
}

/* ---- Recognize ---- */

int CmOCRSDK_AddFileToRecognizeList(const char *filePath)
{
    if (filePath == NULL)
    {
        return CMOCR_INVALID_ARGUMENT;
    }
    recognizeList = realloc(recognizeList, (recognizeCount + 1) * sizeof(char *));
    recognizeList[recognizeCount++] = strdup(filePath);
    return CMOCR_OK;
}

int CmOCRSDK_RegProgressBarCallBack(ProgressCallBack callbackFun)
{
    progressCallBack = callbackFun;
    return CMOCR_OK;
}

int CmOCRSDK_CancelProcess(void)
{
    cancelRequested = 1;
    return CMOCR_OK;
}

static bool isCancelRequested(void *cancelThis, int words)
{
    return cancelRequested != 0;
}

/* 一つのページを読み、文字をテキストファイルか PDF に書く。 */
static int recognizePage(const char *srcfilePath, ETEXT_DESC *monitor, FILE *text, TessResultRenderer *renderer)
{
    PIX *pix = pixRead(srcfilePath);
    if (pix != NULL && detectTextOrientation)
    {
        PIX *upright = uprightPix(pix);
        pixDestroy(&pix);
        pix = upright;
    }
    if (pix == NULL)
    {
        return CMOCR_READ_FAILED;
    }
    TessBaseAPISetInputName(engine, srcfilePath);
    TessBaseAPISetImage2(engine, pix);
    int result = TessBaseAPIRecognize(engine, monitor) != 0 ? CMOCR_READ_FAILED : CMOCR_OK;
    if (cancelRequested)
    {
        result = CMOCR_CANCELLED;
    }
    else if (result == CMOCR_OK && renderer != NULL)
    {
        result = TessResultRendererAddImage(renderer, engine) ? CMOCR_OK : CMOCR_WRITE_FAILED;
    }
    else if (result == CMOCR_OK)
    {
        char *page = TessBaseAPIGetUTF8Text(engine);
        result = fputs(page, text) >= 0 ? CMOCR_OK : CMOCR_WRITE_FAILED;
        TessDeleteText(page);
    }
    pixDestroy(&pix);
    return result;
}

/* 認識リストの画像を一枚ずつ language で読み、filePath に書く。.pdf なら PDF、それ以外は UTF-8 のテキスト。 */
static int convertToFile(const char *filePath, const char *language)
{
    if (engine == NULL)
    {
        return CMOCR_NOT_INITIALIZED;
    }
    if (recognizeCount == 0)
    {
        return CMOCR_EMPTY_LIST;
    }
    if (filePath == NULL || language == NULL)
    {
        return CMOCR_INVALID_ARGUMENT;
    }
    if (strcmp(TessBaseAPIGetInitLanguagesAsString(engine), language) != 0
        && TessBaseAPIInit3(engine, NULL, language) != 0)
    {
        TessBaseAPIInit3(engine, NULL, NULL);
        return CMOCR_LANGUAGE_FAILED;
    }

    size_t length = strlen(filePath);
    FILE *text = NULL;
    TessResultRenderer *renderer = NULL;
    if (length > 4 && strcasecmp(filePath + length - 4, ".pdf") == 0)
    {
        char *outputBase = strndup(filePath, length - 4);
        renderer = TessPDFRendererCreate(outputBase, TessBaseAPIGetDatapath(engine), pdfType == 1);
        free(outputBase);
        if (!TessResultRendererBeginDocument(renderer, ""))
        {
            TessDeleteResultRenderer(renderer);
            return CMOCR_WRITE_FAILED;
        }
    }
    else if ((text = fopen(filePath, "wb")) == NULL)
    {
        return CMOCR_WRITE_FAILED;
    }

    ETEXT_DESC *monitor = TessMonitorCreate();
    TessMonitorSetCancelFunc(monitor, isCancelRequested);
    int result = CMOCR_OK;
    for (int i = 0; i < recognizeCount && result == CMOCR_OK; i++)
    {
        result = cancelRequested ? CMOCR_CANCELLED : recognizePage(recognizeList[i], monitor, text, renderer);
        if (result == CMOCR_OK && progressCallBack != NULL)
        {
            progressCallBack((i + 1) * 100 / recognizeCount, i + 1, 0, 0);
        }
    }
    TessMonitorDelete(monitor);

    if (renderer != NULL)
    {
        if (!TessResultRendererEndDocument(renderer) && result == CMOCR_OK)
        {
            result = CMOCR_WRITE_FAILED;
        }
        TessDeleteResultRenderer(renderer);
    }
    else if (fclose(text) != 0 && result == CMOCR_OK)
    {
        result = CMOCR_WRITE_FAILED;
    }
    return result;
}

int CmOCRSDK_ConvertToFile(const char *filePath, const char *language)
{
    cancelRequested = 0;
    int result = convertToFile(filePath, language);
    for (int i = 0; i < recognizeCount; i++)
    {
        free(recognizeList[i]);
    }
    recognizeCount = 0;
    return result;
}

/* ---- Code ---- */

struct CodeInfo
{
    int top;
    char *data;
};

static int compareTop(const void *left, const void *right)
{
    return ((const struct CodeInfo *)left)->top - ((const struct CodeInfo *)right)->top;
}

/* 画像の一次元バーコード、または QR コードを読み、上から順に barcodeInfo に残す。 */
static int recognizeCodes(const char *srcfilePath, int quickMark, char *strText, int strTextLen)
{
    for (int i = 0; i < barcodeCount; i++)
    {
        free(barcodeInfo[i].data);
    }
    barcodeCount = 0;
    PIX *pix = srcfilePath == NULL ? NULL : pixRead(srcfilePath);
    if (pix == NULL)
    {
        return CMOCR_READ_FAILED;
    }
    PIX *gray = pixConvertTo8(pix, 0);
    int width = pixGetWidth(gray), height = pixGetHeight(gray);
    l_uint8 *data;
    size_t dataLength;
    pixGetRasterData(gray, &data, &dataLength);
    pixDestroy(&gray);
    pixDestroy(&pix);

    zbar_image_scanner_t *scanner = zbar_image_scanner_create();
    if (quickMark)
    {
        zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
    }
    zbar_image_scanner_set_config(scanner, ZBAR_QRCODE, ZBAR_CFG_ENABLE, quickMark);
    zbar_image_scanner_set_config(scanner, ZBAR_SQCODE, ZBAR_CFG_ENABLE, 0);
    zbar_image_t *image = zbar_image_create();
    zbar_image_set_format(image, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(image, width, height);
    zbar_image_set_data(image, data, dataLength, zbar_image_free_data);
    int found = zbar_scan_image(scanner, image);

    barcodeInfo = realloc(barcodeInfo, (found > 0 ? found : 1) * sizeof(struct CodeInfo));
    const zbar_symbol_t *symbol = zbar_image_first_symbol(image);
    for (; symbol != NULL && barcodeCount < found; symbol = zbar_symbol_next(symbol))
    {
        barcodeInfo[barcodeCount].top = height;
        for (unsigned i = 0; i < zbar_symbol_get_loc_size(symbol); i++)
        {
            int y = zbar_symbol_get_loc_y(symbol, i);
            barcodeInfo[barcodeCount].top = y < barcodeInfo[barcodeCount].top ? y : barcodeInfo[barcodeCount].top;
        }
        barcodeInfo[barcodeCount++].data = strdup(zbar_symbol_get_data(symbol));
    }
    qsort(barcodeInfo, barcodeCount, sizeof(struct CodeInfo), compareTop);
    zbar_image_destroy(image);
    zbar_image_scanner_destroy(scanner);

    if (strText != NULL && strTextLen > 0)
    {
        snprintf(strText, strTextLen, "%s", barcodeCount > 0 ? barcodeInfo[0].data : "");
    }
    return CMOCR_OK;
}

/* index の意味は不明のまま受け取る。 */
int CmOCRSDK_RecBarcode(int index, const char *srcfilePath, char *strText, int strTextLen)
{
    return recognizeCodes(srcfilePath, 0, strText, strTextLen);
}

int CmOCRSDK_RecQuickMark(int index, const char *srcfilePath, char *strText, int strTextLen)
{
    return recognizeCodes(srcfilePath, 1, strText, strTextLen);
}

int CmOCRSDK_GetBarcodeInfoCount(void)
{
    return barcodeCount;
}

int CmOCRSDK_GetBarcodeInfo(int index, char *strText, int strTextLen)
{
    if (index < 0 || index >= barcodeCount || strText == NULL || strTextLen <= 0)
    {
        return CMOCR_INVALID_ARGUMENT;
    }
    snprintf(strText, strTextLen, "%s", barcodeInfo[index].data);
    return CMOCR_OK;
}

