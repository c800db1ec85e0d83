namespace Lantero.DebugAssist
{
// admet is the legacy_admet value found in the opcode table
// we don't really need to know lea yet (d -> Mb 0 0 0)
// using these values instead of the admet values makes the code a little
// more efficient since if statements can be reduced by using a bitwise op
// i.e. (admet & Mb) is false if admet defined memory not registers as destination
struct ia32_operand
{
	public ia32_operand(int mod, int type){
		admet = mod;
		optype = type;
	}
	public int admet;
	public int optype;	// used only for sema (semantic) decoding
}


// one entry of the ia-32 opcode map
internal class ia32_entry
{
	public string name;
	public int otable;
	public byte tabidx;
	public bool hasModRM;
	// has two different representations
	// but legacyType is used in initialzing the table
	public ia32_operand[] operands = new ia32_operand[3];

	public int legacyType;
	// used only for semantics
	public int opsema;

	/// <summary>
	/// This leaves name null and the numeric fields zero, but the operand array still exists.
	/// </summary>
	public ia32_entry()
	{
	}
	/// <summary>
	/// ia32_operand is a struct, so each operand is copied into the array, and later changes to the
	/// caller's values do not reach this entry.
	/// </summary>
	public ia32_entry(string name, int otable, byte tabidx, bool hasModRM,
			   ia32_operand operand0, ia32_operand operand1, ia32_operand operand2,
			   int legacyType, int opsema)
	{
		this.name = name;
		this.otable = otable;
		this.tabidx = tabidx;
		this.hasModRM = hasModRM;
		operands[0] = operand0;
		operands[1] = operand1;
		operands[2] = operand2;
		this.legacyType = legacyType;
		this.opsema = opsema;
	}
    	
}
}
