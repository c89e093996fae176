using Xamarin.Forms;

namespace KhaneyeMan.Models
{
    /// <summary>
    /// A 433 MHz decoder entry: remote (۵), sensor (۶), wire detector (۹) or IR keypad (۱۱).
    /// </summary>
    public class Dec433
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Icon { get; set; }
        public Button btEnable { get; set; }
        public Button btDisable { get; set; }
        public Button bt1 { get; set; }
        public Button bt2 { get; set; }
        public Button bt3 { get; set; }
        public Button bt4 { get; set; }
        public Button bt5 { get; set; }
    }
}
