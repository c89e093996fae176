/*
 * A scenario entry with an id, title, type and status, plus its enable button.
 */
using Xamarin.Forms;

namespace KhaneyeMan.Models
{
    public class Scenarios
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public Button btEnable { get; set; }
    }
}
