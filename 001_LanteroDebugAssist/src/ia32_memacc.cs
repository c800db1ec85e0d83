/*
 * Describes one memory operand: base and index registers, displacement in imm, scale, size and
 * address size, with iS marking it present. Each set method fills one addressing form, and unused
 * registers stay -1.
 */
namespace Lantero.DebugAssist
{
internal class ia32_memacc
{
	public bool iS;

	public bool read;
	public bool write;
	public bool nt;
	public bool prefetch;

	public int[] regs = new int[2];
	public int addr_size;
	public long imm;
	public int scale;

	public int size;
	public int sizehack;

	public int prefetchlvl;
	public int prefetchstt;

	public ia32_memacc()
	{
		iS = false;
		read = false;
		write = false;
		nt = false;
		prefetch = false;
		// The default addr_size is 2 and set16 uses 1; the other setters take the caller's value.
		addr_size = 2;
		imm = 0;
		scale = 0;
		size = 0;
		sizehack = 0;
		prefetchlvl = -1;
		prefetchstt = -1;
		regs[0] = -1;
		regs[1] = -1;
	}

	public void set16(int reg0, int reg1, long disp)
	{
		iS = true;
		addr_size = 1;
		regs[0] = reg0;
		regs[1] = reg1;
		imm = disp;
	}
	/// <summary>
	/// Leaves regs[1] and scale unchanged, so on a fresh object they stay -1 and 0.
	/// </summary>
	public void set(int reg, long disp, int addr_sz)
	{
		iS = true;
		addr_size = addr_sz;
		regs[0] = reg;
		imm = disp;
	}
	public void set_sib(int bAse, int scal, int indx, long disp, int addr_sz)
	{
		iS = true;
		addr_size = addr_sz;
		regs[0] = bAse;
		regs[1] = indx;
		scale = scal;
		imm = disp;
	}
	public void setXY(int reg, int _size, int _addr_size)
	{
		iS = true;
		regs[0] = reg;
		size = _size;
		addr_size = _addr_size;
	}
}

}
