/*
 * Exposes the shared image button and ad views under this library's own type names, adding no
 * members.
 */
using lori.lib.mob.Control;

namespace velrelor.lib.mob.Control
{
    public class VelrelorImageButton : LoriImageButton
    {
    }

    public class VelrelorAdMobView : LoriAdMobView
    {
    }

    public class VelrelorAdMicrosoftView : LoriAdMicrosoftView
    {
    }
}
