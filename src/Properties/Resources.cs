using System.IO;

namespace SYRATO.Jps2Access.Executables.Server.Properties
{
    /// <summary>
    /// The assembly's resources: <see cref="SYRATO_Jps2Access"/> is the service certificate with its key
    /// (PKCS#12, embedded from SYRATO_Jps2Access.pfx; its public part is SYRATO_Jps2Access.cer).
    /// </summary>
    internal static class Resources
    {
        internal static byte[] SYRATO_Jps2Access
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SYRATO_Jps2Access.pfx"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
