using Agora.Rtc;

namespace Zenroro.SchoolMetaverse.AreaInsegnanti
{
    /// <summary>
    /// This class holds Statiche of Info
    /// </summary>
    public static class StaticheAgora
    {
        /// <summary>
        /// Shared across scenes; nothing in this file keeps it in sync with the channel.
        /// </summary>
        public static int UserNumbers;
    }
}
