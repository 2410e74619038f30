/*
 * Button subclass that adds nothing to the Xamarin.Forms Button; its constructor is empty.
 */
using Xamarin.Forms;

namespace giftcardbal.Control
{
    public class Buttoner : Button
    {
        public Buttoner()
        {

        }
    }
}
