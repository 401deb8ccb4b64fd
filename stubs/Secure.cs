// Stand-in for the security manager's signature check, which can't be had here. It verifies no
// signature: it accepts a whole cabinet file, one that begins with "MSCF" and whose 32-bit
// little-endian size at offset 8 equals the file's length, and refuses anything else.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace TorritixSecurityManager
{
    public class Secure
    {
        public bool Verify(string strFilePath)
        {
            try
            {
                using (FileStream stream = File.OpenRead(strFilePath))
                {
                    byte[] arrHeader = new byte[12];
                    if (stream.ReadAtLeast(arrHeader, arrHeader.Length, false) < arrHeader.Length)
                    {
                        return false;
                    }
                    return Encoding.ASCII.GetString(arrHeader, 0, 4) == "MSCF"
                        && BinaryPrimitives.ReadUInt32LittleEndian(arrHeader.AsSpan(8)) == stream.Length;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
