using System.Runtime.InteropServices;

namespace JalraVan.Encryption.Internal.EndWindow
{
    /// <summary>
    /// The COM interface of the library, and of the host's callback. The Guid is the interface id
    /// that registered clients bind to, so it must stay fixed.
    /// </summary>
    [ComVisible(true)]
    [Guid("CBEADF63-CD13-4917-B1EF-1FFB6AEB6EB7")]
    public interface ArrangeWindow
    {
        /// <summary>
        /// Runs one command.
        /// </summary>
        /// <param name="command">The command number.</param>
        /// <param name="input">The command's input, or null.</param>
        /// <param name="keyData">The key data, or null.</param>
        /// <param name="keyId">The key id.</param>
        /// <param name="output">A second result, null for every command of the library.</param>
        /// <param name="callback">The host's callback, or null.</param>
        /// <returns>The command's result, or null.</returns>
        byte[] IntroduceSubroutine(int command, byte[] input, byte[] keyData, long keyId,
            out byte[] output, ArrangeWindow callback);
    }
}
