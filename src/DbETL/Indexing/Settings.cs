/// <summary>
/// Values that report their serialized size and convert to and from bytes.
/// </summary>
public interface Settings
{
    int SerializedSize();
    byte[] ToBytes();
    void FromBytes(byte[] bytes_);
}
