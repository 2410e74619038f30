/*
 * Content page with a KeyPressed event that callers raise through SendKeyPressed. The constructor
 * subscribes its own handler, which logs every key it receives through DebugController.
 */
using System;
using lori.lib.mob.Controller;
using Xamarin.Forms;

namespace giftcardbal.Control
{
    public class CustomPage : ContentPage
    {
        public CustomPage()
        {
            this.KeyPressed += CustomPage_KeyPressed;
        }

        public event EventHandler<KeyEventArgs> KeyPressed;
        public void SendKeyPressed(object sender,KeyEventArgs e) {
            if (this.KeyPressed != null) {
                this.KeyPressed(sender, e);
            }
        }

        private void CustomPage_KeyPressed(object sender, KeyEventArgs e) {
            DebugController.Log("Key pressed: "+e.Key);
        }
    }
}
