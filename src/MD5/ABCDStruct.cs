/*
 * Groups four unsigned 32-bit words as one value type, copied whole on assignment.
 */
namespace MD5
{
    internal struct ABCDStruct 
    {
        internal uint A;
        internal uint B;
        internal uint C;
        internal uint D;
    }
}
