/*
 * Exposes the encryption commands to COM clients. The class implements ArrangeWindow explicitly,
 * so its one method is reachable only through that interface. Every call goes unchanged to a
 * single CommandProcessor created per instance, so state the processor keeps between calls, such
 * as a stored activation key, lasts as long as this COM object.
 */
using System;
using System.Runtime.InteropServices;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.SupportMessage;

namespace JalraVan.Encryption.Com
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(ArrangeWindow))]
    [Guid("420EDA2D-5B29-4910-8A40-6401B17D935C")]
    public class JalraVanEncryptionCom : ArrangeWindow
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every call on this object shares
        /// it.
        /// </summary>
        private readonly CommandProcessor processor;

        private static void WriteTrace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public JalraVanEncryptionCom()
        {
            processor = new CommandProcessor();
        }

        private byte[] Execute(int command, byte[] input, byte[] keyData, long keyId, out byte[] output, ArrangeWindow callback)
        {
            return processor.Execute(command, input, keyData, keyId, out output, callback);
        }

        byte[] ArrangeWindow.IntroduceSubroutine(int command, byte[] input, byte[] keyData,
            long keyId, out byte[] output, ArrangeWindow callback)
        {
            return Execute(command, input, keyData, keyId, out output,
                callback);
        }
    }
}
