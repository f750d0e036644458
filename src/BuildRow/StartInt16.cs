/*
 * Runs an activation check that passes the stored NegotiateChar value through a chain of helper
 * steps, from an RSA provider and key blobs to a decoded session parsed into an AdministerDate. It
 * then checks that record's optional validity period against the current time and its optional
 * version range. Any exception in this chain makes the check return false, and the RSA provider is
 * disposed either way. It also builds the CompleteControl string once, picking one character per
 * table row from NegotiateGrid.DestroyList, and caches it in a static field. The TRACE define lets
 * the Trace call in BuildApplication compile.
 */
#define TRACE

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using JalraVan.Encryption.Internal.EndWindow;
using JalraVan.Encryption.Internal.ObserveLong;
using JalraVan.Encryption.Internal.ClearDatabase;
using System.Runtime.CompilerServices;


namespace JalraVan.Encryption.Internal.BuildRow
{
    partial class StartInt16
    {
        /// <summary>
        /// Reads and writes DesignMethod; InitiateActivation passes this value to DestroyTimeSpan
        /// as its first input.
        /// </summary>
        internal string NegotiateChar { get => DesignMethod; set => DesignMethod = value; }

        internal bool InitiateActivation(ArrangeWindow WaitForResponse)
        {
            // Declared outside the try so the finally block can dispose whatever DestroyTimeSpan
            // assigned; the null-conditional call covers the case where nothing was assigned.
            RSACryptoServiceProvider rsa = null;

            try
            {
                // buffer and publicKeyBytes are kept until ReadFunc receives them after the
                // response is parsed.
                DestroyTimeSpan(NegotiateChar, out rsa, out byte[] buffer, out byte[] publicKeyBytes);

                DestroyFile(rsa, out byte[] enableSession, out byte[] rsaPublicKeyBlob);

                // The key comes from the caller's ArrangeWindow together with the public key blob
                // from DestroyFile, and DocumentGrid uses it next.
                TranslateChar(WaitForResponse, rsaPublicKeyBlob, out byte[] key);

                byte[] session = new byte[0];

                DocumentGrid(enableSession, key, out session);

                LicenseBlock nc = new LicenseBlock();
                // The DecodeBytes result replaces session only when it is non-null; otherwise the
                // DocumentGrid output goes on unchanged.
                byte[] myresp = nc.DecodeBytes(session, null);
                if (myresp != null)
                    session = myresp;

                byte[] decrypted;
                bool isRetryResponse;
                WaitForParameter(session, out decrypted, out isRetryResponse);

                AdministerDate ad = AdministerDate.CypherInteger(decrypted);

                int version = ad.InitiateTime;
                RunInt32 type = ad.DestroyDatabase;
                int infoLen = ad.ActivateTime;

                // Any exception from ReadFunc falls through to the catch, so the method returns
                // false.
                ReadFunc(ad, buffer, publicKeyBytes);


                // A missing period means no time limit. Otherwise the current local time must fall
                // inside it, or the thrown exception turns into false.
                ValidityPeriod? ci = ad.VerifyVariable;
                if (ci != null)
                {
                    if (!ci.Value.Contains(DateTimeOffset.Now))
                        throw new Exception();
                }


                // A missing range skips this check; a range failing Contains(1, 2) ends in false.
                VersionRange? cd = ad.NegotiateInt32;
                if (cd != null)
                {
                    if (!cd.Value.Contains(1, 2))
                        throw new Exception();
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure above, including the deliberate throws, ends here, so callers see
                // only false.
                return false;
            }
            finally { rsa?.Dispose(); }
        }

        private string DesignMethod;

        /// <summary>
        /// Holds the CompleteControl result after the first build, so later reads skip DestroyList.
        /// </summary>
        private static string DecryptList;
        private static string EnqueueWindow;
        private static string ArrangeView;

        // Each row: start of b, c, d; steps for b, c, d; offsets for the b, c and d branches.
        private static readonly int[][] CompleteControlTable = new int[][]
        {
            new int[] { 34, 10, 89, 4, 3, 1, 739, 673, 720 },
            new int[] { 57, 145, 53, 1, 1, 4, 185, 143, 176 },
            new int[] { 6, 3, 40, 2, 2, 5, 344, 321, 327 },
            new int[] { 55, 225, 12, 5, 1, 1, 462, 484, 466 },
            new int[] { 133, 62, 7, 1, 7, 2, 190, 154, 155 },
            new int[] { 20, 115, 50, 1, 4, 1, 116, 165, 145 },
            new int[] { 34, 24, 37, 3, 6, 2, 265, 291, 315 },
            new int[] { 28, 26, 44, 2, 2, 3, 189, 164, 209 },
            new int[] { 88, 33, 54, 5, 4, 1, 342, 341, 323 },
            new int[] { 25, 40, 63, 4, 1, 3, 217, 202, 184 },
            new int[] { 65, 112, 62, 2, 3, 3, 187, 154, 125 },
            new int[] { 28, 2, 112, 4, 3, 1, 164, 182, 186 },
            new int[] { 145, 6, 65, 4, 1, 1, -75, -117, -57 },
            new int[] { 77, 88, 74, 1, 4, 3, 189, 186, 181 },
            new int[] { 222, 25, 213, 2, 6, 1, 510, 487, 488 },
            new int[] { 46, 26, 7, 1, 1, 3, 29, -18, 9 },
            new int[] { 68, 52, 25, 4, 2, 1, 192, 184, 199 },
            new int[] { 21, 16, 20, 3, 4, 2, 227, 206, 234 },
            new int[] { 106, 2, 35, 3, 2, 2, 262, 254, 284 },
            new int[] { 220, 219, 116, 3, 3, 2, 507, 482, 464 },
            new int[] { 52, 46, 29, 3, 7, 1, 162, 115, 153 },
            new int[] { 63, 24, 20, 1, 6, 3, 16, 0, 33 },
            new int[] { 62, 2, 19, 7, 8, 1, 545, 571, 610 },
            new int[] { 153, 133, 108, 1, 3, 6, 244, 301, 264 },
            new int[] { 16, 50, 147, 4, 4, 1, 185, 226, 188 },
            new int[] { 2, 39, 15, 3, 2, 2, 180, 149, 148 },
            new int[] { 148, 145, 15, 3, 3, 5, 527, 575, 497 },
            new int[] { 8, 79, 53, 2, 1, 1, 393, 377, 384 },
            new int[] { 24, 62, 87, 5, 7, 2, 442, 423, 435 },
            new int[] { 52, 55, 25, 2, 3, 4, 462, 495, 457 },
            new int[] { 198, 34, 74, 4, 3, 1, 400, 352, 377 },
            new int[] { 220, 9, 6, 2, 6, 1, 387, 369, 416 },
            new int[] { 2, 53, 115, 1, 1, 3, 338, 282, 293 },
            new int[] { 49, 25, 8, 2, 7, 3, 76, 108, 138 },
            new int[] { 40, 2, 82, 5, 7, 7, 187, 245, 226 },
            new int[] { 65, 61, 93, 4, 1, 2, 527, 530, 564 },
        };

        /// <summary>
        /// For each row, moves three positions with Advance, takes the strictly largest of b, c and
        /// d, subtracts the other two and adds that branch's offset. For example, b=50, c=10, d=5
        /// with a b offset of 100 gives index 135.
        /// </summary>
        static string CompleteControl
        {
            get
            {
                if (DecryptList != null) return DecryptList;
                string source = NegotiateGrid.DestroyList();
                StringBuilder sb = new StringBuilder();
                foreach (int[] row in CompleteControlTable)
                {
                    int b = Advance(source, row[0], row[3]);
                    int c = Advance(source, row[1], row[4]);
                    int d = Advance(source, row[2], row[5]);
                    int index;
                    // Ties for the largest value fall through to the d branch.
                    if (b > c && b > d)
                        index = b - c - d + row[6];
                    else if (c > b && c > d)
                        index = c - b - d + row[7];
                    else
                        index = d - b - c + row[8];
                    sb.Append(source[index]);
                }
                DecryptList = sb.ToString();
                return DecryptList;
            }
        }

        /// <summary>
        /// Each step reads the character just before the 1-based position and jumps one past its
        /// next occurrence at or after position. For example, with "abcab", position 1 and one
        /// step, 'a' is found at 3, giving 4. If the character is not found, IndexOf returns -1 and
        /// position becomes 0.
        /// </summary>
        private static int Advance(string source, int position, int steps)
        {
            for (int i = 0; i < steps; i++)
                position = source.IndexOf(source[position - 1], position) + 1;
            return position;
        }

        /// <summary>
        /// Output goes to the configured trace listeners.
        /// </summary>
        private static void BuildApplication(string ComputeStack)
        {
            Trace.WriteLine(ComputeStack);
        }
    }
}
