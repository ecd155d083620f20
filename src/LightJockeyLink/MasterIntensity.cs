using System;

namespace PelreLia.LightJockeyLink
{
    internal partial class LightJockey
    {
        public unsafe partial struct MasterIntensity
        {
            /// <summary>
            /// Marks the master as set and gives its value; masters left unmarked keep their level.
            /// </summary>
            public void SetMaster(byte index, byte value)
            {
                if (index >= 9)
                    throw new ArgumentOutOfRangeException(nameof(index));
                MasterFlags[index] = 1;
                MasterValues[index] = value;
            }
        }
    }
}
