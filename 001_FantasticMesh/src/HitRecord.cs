/*
 * Decodes a flat uint buffer of records placed back to back into structs. Each record is a name
 * count, then a minimum depth, a maximum depth and that many names.
 */
using OpenTK;


namespace FantasticMesh
{


    public struct HitRecord
    {
        public uint MinimumDepth, MaximumDepth;
        /// <summary>
        /// Unsigned subtraction, so a maximum below the minimum wraps around to a large value.
        /// </summary>
        public uint DeltaDepth { get { return MaximumDepth - MinimumDepth; } }
        public uint[] Names;

        public static HitRecord[] ConstructHitRecords(int recordsCount, uint[] buffer)
        {
            // j starts at -1 and is incremented before every read, so it always marks the last
            // word used. Buffer {1, 10, 20, 7} gives depths 10 to 20 with names {7}.
            int j = -1;
            var ConstructedHitRecords = new HitRecord[recordsCount];
            for (var i = 0; i < recordsCount; i++)
            {
                j++;
                var hitrecord = default(HitRecord);
                var nameLength = buffer[j];
                j++;
                hitrecord.MinimumDepth = buffer[j];
                j++;
                hitrecord.MaximumDepth = buffer[j];

                // A record with zero names keeps Names null, not an empty array.
                if (nameLength != 0)
                {
                    hitrecord.Names = new uint[nameLength];
                    for (var k = 0; k < nameLength; k++)
                    {
                        j++;
                        hitrecord.Names[k] = buffer[j];
                    }
                }
                ConstructedHitRecords[i] = hitrecord;
            }
            return ConstructedHitRecords;
        }
    }
}
