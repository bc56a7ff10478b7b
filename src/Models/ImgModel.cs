/*
 * Wraps one image address; OnLineTestViewModel fills these with absolute URLs.
 */
namespace testShell.Models
{
    public class ImgModel
    {
        public string ImgUrl { get; set; }
    }
}
