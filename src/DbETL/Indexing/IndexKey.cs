/// <summary>
/// Keys that compare with each other and convert to and from bytes.
/// </summary>
public interface IndexKey
{
    int CompareTo(IndexKey other_);
    int SerializedSize();
    byte[] ToBytes();
    void FromBytes(byte[] bytes_);
}
