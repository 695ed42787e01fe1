using System.Runtime.Serialization;

namespace Presenter.Model
{
    // 云端文件上传/查询的应答 (JSON)
    [DataContract]
    internal class UploadResponse
    {
        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public string SecurityCode { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public uint FileSize { get; set; }

        // 二维码中间的图标
        [DataMember]
        public string Logo { get; set; }

        // 过期时间 (Unix 秒)
        [DataMember]
        public ulong Expired { get; set; }
    }
}
