using System;

namespace SDKImporter.PCB
{
    /// <summary>
    /// Value key made of two IDs; equal pairs give equal hashes, so it can be used as a dictionary
    /// key.
    /// </summary>
    class IDPair 
    {
        public UInt32 ID1 { get; private set; }
        public UInt32 ID2 { get; private set; }

        public IDPair(UInt32 id1, UInt32 id2)
        {
            ID1 = id1;
            ID2 = id2;
        }

        public override bool Equals(Object obj)
        {
            // Return true if obj and this are the same reference,
            // i.e. they represent the same object.
            if (this == obj)
            {
                return true;
            }

            // Parameter cast
            if (obj is IDPair)
            {
                var idPair = (IDPair)obj;
                return ID1 == idPair.ID1 && ID2 == idPair.ID2;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so (1,2) and (2,1) share a hash; lookups stay correct because
            // Equals compares each ID in its own position.
            return ID1.GetHashCode() ^ ID2.GetHashCode();
        }
    }

    class IntfList : DXP.InterfaceList { }
}
