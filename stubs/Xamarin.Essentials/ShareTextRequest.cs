// Stand-in for Xamarin.Essentials (ShareTextRequest): the text, title and link handed to the share sheet.
namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }

        public string Uri { get; set; }
    }
}
