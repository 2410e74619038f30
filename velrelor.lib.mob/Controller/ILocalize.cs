using System.Globalization;
using System.Threading.Tasks;

namespace velrelor.lib.mob.Controller
{
    /// <summary>
    /// The platform's language: the current culture, the one to start with, and applying one.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo CultureInfo { get; }
        Task<CultureInfo> GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
