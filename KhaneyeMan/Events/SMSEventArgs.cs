/*
 * Event data carrying a sender phone number and a message text.
 */
using System;

namespace KhaneyeMan.Events
{
    public class SMSEventArgs : EventArgs
    {
        public string PhoneNumber { get; set; }
        public string Message { get; set; }
    }
}
