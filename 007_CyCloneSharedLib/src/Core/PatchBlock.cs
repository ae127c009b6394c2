/*
 * Holds a source offset, a destination offset and a data length as plain serializable values, with
 * setters that store any long, including negatives, unchecked.
 */
using System;

namespace CyClone.Core
{
  [Serializable]
  public class PatchBlock : IPatchBlock
  {
    long mdestOffset;
    long msourceOffset;
    long mDataLength;

    public long SourceOffset
    {
      get { return msourceOffset; }
      set { msourceOffset = value; }
    }

    public long DestinationOffset
    {
      get { return mdestOffset; }
      set { mdestOffset = value; }
    }

    public long DataLength
    {
      get { return mDataLength; }
      set { mDataLength = value; }
    }
  }
}
