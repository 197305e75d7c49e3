namespace Jp.Co.Sony.VersionupTool.PackageUtility
{
    /// <summary>
    /// パッケージ判明時の種別
    /// </summary>
    internal enum VTPackageType
    {
        /// <summary>
        /// 通常パッケージ
        /// </summary>
        normal,
        /// <summary>
        /// 暗号化パッケージ
        /// </summary>
        encrypto
    }
    /// <summary>
    /// パッケージのエラー種別
    /// </summary>
    internal enum VTPackageErrorType
    {
        /// <summary>
        /// エラーなし
        /// </summary>
        NoError,
        /// <summary>
        /// 暗号化パケージが存在しない
        /// </summary>
        EncryptoPackageNotFound,
        /// <summary>
        /// 暗号化パッケージの中身を読めない
        /// </summary>
        EncryptoPackageNotRead,
        /// <summary>
        /// 暗号化パッケージが複数ある
        /// </summary>
        EncryptopackageCountOver,
        /// <summary>
        /// 暗号化パッケージのオプションID数が異常
        /// </summary>
        EncryptoPackageNotSupportOptionIdCount,
        /// <summary>
        /// 暗号化パッケージにサポートしていないバージョンが指定されている
        /// </summary>
        EncryptoPackageNotSupportVersion,
        /// <summary>
        /// チェックサムファイルを読めない
        /// </summary>
        SumCheckNotRead,
        /// <summary>
        /// チェックサムが一致しない
        /// </summary>
        SumCheckNoMatch,
        /// <summary>
        /// B&Pバージョンを読めない
        /// </summary>
        BAndPVersionNotRead,
        /// <summary>
        /// B&P バージョン情報のフォーマット不正
        /// </summary>
        BAndPVersionFormatError,
        /// <summary>
        /// 暗号化パッケージの復号処理不正
        /// </summary>
        DecreptoError,
        /// <summary>
        /// 暗号化パッケージの解凍処理不正
        /// </summary>
        DecompressError
    }
}
