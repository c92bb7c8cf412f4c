using System.Threading.Tasks;

namespace ralnelia.VideoLibrary
{
    // this is the interface for the video picker, with 1 maind function
    // to get the path of the file from the gallery
    public interface IVideoPicker
    {
		Task<string> GetVideoFileAsync();
    }
}
