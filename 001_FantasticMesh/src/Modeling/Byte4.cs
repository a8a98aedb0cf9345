/*
 * Holds four bytes as a color that also works as a 32-bit counter, with R as the lowest byte and A
 * as the highest. IncrementOne steps through values in that order, and CompareTo ranks them the
 * same way, so values made by repeated increments sort in the order they were produced. Equality
 * and hashing compare all four bytes.
 */
using System;
using OpenTK.Graphics.OpenGL4;
using Geometry;

namespace FantasticMesh.Modeling
{
    // byte colors
    public struct Byte4 : IComparable<Byte4>, IEquatable<Byte4>
    {
        public readonly byte R, G, B, A;
        /// <summary>
        /// The array needs at least four elements; only the first four are read, and a shorter
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public Byte4(byte[] input)
        {
            R = input[0];
            G = input[1];
            B = input[2];
            A = input[3];
        }
        public Byte4(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
        /// <summary>
        /// All four bytes are 255, the one value IncrementOne rejects.
        /// </summary>
        public static Byte4 NullColor = new Byte4(255, 255, 255, 255);

        public byte[] ToByteArray()
        {
            return new byte[] { R, G, B, A };
        }
        public UInt32 ToUInt32()
        {
            byte[] values = new byte[] { R, G, B, A };
            // BitConverter uses the machine byte order, so on little-endian systems R becomes the
            // lowest byte, matching IncrementOne.
            return BitConverter.ToUInt32(values, 0);
        }
        public override string ToString()
        {
            return R + ", " + G + ", " + B + ", " + A;
        }
        /// <summary>
        /// increments as 32 bit unsigned integer
        /// </summary>
        /// <returns></returns>
        public Byte4 IncrementOne()
        {
            byte r = R, g = G, b = B, a = A;
            // A 255 byte wraps to 0 and carries into the next; for example (255, 255, 3, 0)
            // becomes (0, 0, 4, 0).
            if (r == 255)
            {
                r = 0;
                if (g == 255)
                {
                    g = 0;
                    if (b == 255)
                    {
                        b = 0;
                        if (a == 255) { throw new ModelingException("Can't find more than 32 bits for incrementing"); }
                        else a++;
                    }
                    else b++;
                }
                else g++;
            }
            else r++;

            return new Byte4(r, g, b, a);
        }
        public int CompareTo(Byte4 other)
        {
            // A is compared first and R last, the reverse of field order, so the result follows
            // the numeric order of IncrementOne.
            if (this.A > other.A) return 1;
            else if (this.A < other.A) return -1;
            else
            {
                if (this.B > other.B) return 1;
                else if (this.B < other.B) return -1;
                else
                {
                    if (this.G > other.G) return 1;
                    else if (this.G < other.G) return -1;
                    else
                    {
                        if (this.R > other.R) return 1;
                        else if (this.R < other.R) return -1;
                        else return 0;
                    }
                }
            }
        }
        public bool Equals(Byte4 o)
        {
            if (A == o.A && B == o.B && G == o.G && R == o.R) return true;
            else return false;
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj.GetType() != typeof(Byte4)) return false;
            return Equals((Byte4)obj);
        }
        public override int GetHashCode()
        {
            // XOR keeps the hash within 0 to 255, and equal values always hash alike.
            return A ^ B ^ G ^ R;
        }
    }
}
