using log4net.Config;

namespace CommonData
{
    public static class Global
    {
        /// <summary>
        /// The firmware kind: CmdReadFwVersion reports OLD, APPL or BOOT; Pal.Upgrade takes the
        /// same two upgradable kinds as Application and Bootloader.
        /// </summary>
        public enum EnFwType
        {
            OLD,
            APPL,
            BOOT,
            Application = APPL,
            Bootloader = BOOT
        }

        /// <summary>
        /// Configures log4net from the calling program's configuration file.
        /// </summary>
        public static void Init()
        {
            XmlConfigurator.Configure();
        }
    }
}
