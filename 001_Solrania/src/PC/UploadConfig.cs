namespace PC
{
    /// <summary>
    /// 上传配置
    /// </summary>
    public class UploadConfig
    {
        /// <summary>
        /// 是否为base64上传
        /// </summary>
        public bool Base64 { get; set; }

        /// <summary>
        /// base64上传时的文件名
        /// </summary>
        public string Base64Filename { get; set; }

        /// <summary>
        /// 上传的表单字段
        /// </summary>
        public string UploadFieldName { get; set; }

        /// <summary>
        /// 允许的扩展名
        /// </summary>
        public string[] AllowExtensions { get; set; }

        /// <summary>
        /// 文件大小限制（字节）
        /// </summary>
        public int SizeLimit { get; set; }
    }

    /// <summary>
    /// 上传结果
    /// </summary>
    public class UploadResult
    {
        public UploadState State { get; set; }
        public string Url { get; set; }
        public string OriginFileName { get; set; }
        public string ErrorMessage { get; set; }
    }

    public enum UploadState
    {
        Success,
        SizeLimitExceed,
        TypeNotAllow,
        FileAccessError,
        NetworkError,
        Unknown
    }
}
