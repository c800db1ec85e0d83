/*
 * Holds prefix bytes by slot. Slot 4 is read as a REX byte whose low bits 8, 4, 2 and 1 give W, R,
 * X and B.
 */
namespace Lantero.DebugAssist
{
	// this structure surely takes up more space than is needed
internal class ia32_prefixes
{
	public uint count;
	public byte[] prfx = new byte[5];

	public byte opcode_prefix;

	public bool rexW()
	{
		// Example: prfx[4] = 0x48 makes rexW true and the other three false.
		return ((prfx[4] & 8) != 0);
	}
	public bool rexR(){
		return ((prfx[4] & 4) != 0);
	}
	public bool rexX(){
		return ((prfx[4] & 2) != 0);
	}
	public bool rexB(){
		return ((prfx[4] & 1) != 0);
	}
	public byte getOpcodePrefix(){
		return opcode_prefix;
	}
	public byte getAddrSzPrefix(){
		return prfx[3];
	}
	public byte getOperSzPrefix(){
		return prfx[2];
	}
}

}
