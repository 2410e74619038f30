namespace lori.lib.mob.Model
{
    /// <summary>
    /// What the UWP web view bridge hands over: data is base64 of UTF-8 text.
    /// </summary>
    public class UwpData
    {
        public string data { get; set; }
    }
}
