/*
 * Holds the fields of one upload request: an attachment id, image type, base64 image data, token,
 * branch selector and upload kind.
 */
namespace Solrania.WebUI
{
    public class UploadImgJson
    {
        public string id { get; set; }
        public string imagetype { get; set; }
        public string base64String { get; set; }
        public string token { get; set; }
        public string typeId { get; set; }

        public string UploadType { get; set; }
    }
}
