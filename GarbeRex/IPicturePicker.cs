/*
 * Contract for picking a picture asynchronously and returning its data as a stream.
 */
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace GarbeRex
{
    public interface IPicturePicker
    {
        Task<Stream> GetImageStreamAsync();
    }
}
