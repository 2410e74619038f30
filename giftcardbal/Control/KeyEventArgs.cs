/*
 * Event data for CustomPage.KeyPressed, carrying the pressed key as a string.
 */
using System;

namespace giftcardbal.Control
{
    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs() { }

        public string Key { get; set; }
    }
}
