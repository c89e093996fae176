using Xamarin.Forms;

namespace KhaneyeMan.Models
{
    /// <summary>
    /// A wired device of the panel: switch (۱), two-way light (۲) or shutter (۳).
    /// </summary>
    public class Dev
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Icon1 { get; set; }
        public Button btOn1 { get; set; }
        public Button btOn2 { get; set; }
    }
}
