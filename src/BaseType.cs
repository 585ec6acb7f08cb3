using System;
using System.Management;
using System.Diagnostics;

namespace PerfStatus
{
    /// <summary>
    /// Base for sampled items: counter deltas with wraparound, and reading numeric WMI properties
    /// whose width may be 32 or 64 bits.
    /// </summary>
    public class BaseType
    {
        //	a private variable used to determine whether or not the values is a 32 or 64 bit.
        private bool iAm32bit = true;

        // Initializing variables
        public BaseType()
        {
        }

        //	Delta function incorporating wrap around
        //	Because some of the values are greater that 2^32, the value  returned by the WMI module 
        //	is converted to an UInt64.  Once we do delta calculations, we need to account for cases 
        //	where the new value does not fit in 32 bits.  If it does not, we add back 2^32.

        // NOTE: this function can only handle a wrap by 1.
        protected ulong Delta(ulong end, ulong start)
        {
            if (end >= start)
            {
                end -= start;
            }
            else
            {
                end = (start - end);
                // A start above 2^32 means a 64-bit counter, so the result is 2^64 - (start -
                // end). Otherwise a 32-bit wrap is assumed: start 4294967000 and end 100 give 296
                // + 100 = 396.
                if (start > 4294967296)
                {
                    end = ((~(end)) + 1);
                }
                else
                {
                    end = 4294967296 - end;
                }
            }
            return end;
        }

        //
        // Handle the 32bit/64bit issue
        //
        protected UInt64 GetUInt64FromObject(ManagementObject mObj, string propertyName)
        {
            UInt64 tmpValue = 0;
            // Unboxing needs the exact type, so the width that last worked is remembered per
            // instance and tried first. An InvalidCastException flips it and retries once, and a
            // failure in that retry is not caught here. Other errors are logged and give 0.
            if (iAm32bit)
            {
                try
                {
                    tmpValue = (uint)mObj[propertyName];
                }
                catch (InvalidCastException)
                {
                    Trace.WriteLine(ToString() + ": GetUInt64FromObject: InvalidCast, was 32, try 64 bit");
                    iAm32bit = false;
                    tmpValue = (UInt64)mObj[propertyName];
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetUInt64FromObject: exception: ", ex.Message);
                }
            }
            else
            {
                try
                {
                    tmpValue = (UInt64)mObj[propertyName];
                }
                catch (InvalidCastException)
                {
                    Trace.WriteLine(this.ToString() + ": GetUInt64FromObject: InvalidCast, was 64, try 32 bit");
                    iAm32bit = true;
                    tmpValue = (uint)mObj[propertyName];
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetUInt64FromObject: exception: ", ex.Message);
                }
            }

            return tmpValue;
        }

        // Print methods
        protected void OutputLine(string format, params object[] objs)
        {
            // Formatting happens here, and Output.WriteLine(string) passes the result through
            // "{0}", so braces inside values are not read as format items.
            Output.WriteLine(String.Format(format, objs));
        }
    }
}
