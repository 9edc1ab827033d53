//收到的一条协议: 序号, 协议号, 内容
public class ProtobufMsg
{
	public int index;
	public int cmdId;
	public byte[] data;

	/// <summary>
	/// Keeps the caller's array itself, not a copy.
	/// </summary>
	public ProtobufMsg(int index, int cmdId, byte[] data)
	{
		this.index = index;
		this.cmdId = cmdId;
		this.data = data;
	}
}
