/*
 * Plain data holder for one news entry: the constructor copies its seven arguments into public
 * fields, which NewsItem.SetData later reads to fill labels, load the image and decide what a
 * click opens.
 */
namespace CyneRa.Legacy
{

    public class NewsData
    {
        public int id;
        public string title;
        public string textShort;
        public string textLong;
        public string imageUrl;
        public string videoUrl;
        public string linkUrl;

        public NewsData(int id, string title, string textShort, string textLong, string imageUrl, string videoUrl, string linkUrl)
        {
            this.id = id;
            this.title = title;
            this.textShort = textShort;
            this.textLong = textLong;
            this.imageUrl = imageUrl;
            this.videoUrl = videoUrl;
            this.linkUrl = linkUrl;
        }
    }

}
