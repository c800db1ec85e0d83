namespace Lantero.DebugAssist
{
	// hold information on instruction locations
	// only num_prefixes and address_size are valid
	// even if their corresponding operand or so forth don't exist
	// (i.e. sib=-1 even if instruction doesn't use sib)
internal class ia32_locations
{
	public int num_prefixes;

	public int opcode_size;
	public int opcode_position;

	public int disp_size;
	public int disp_position;
	
	public int imm_position;
	public int imm_size;

	public int modrm_position;
	public int modrm_operand;
	public byte modrm_byte;
	public byte modrm_mod;
	public byte modrm_rm;
	public byte modrm_reg;

	public byte sib_byte;
	public int sib_position;

	public int rex_position;
	public byte rex_byte, rex_w, rex_r, rex_x, rex_b;

	public int address_size;

	/// <summary>
	/// Positions start at -1 and sizes at 0. The byte fields read 0 both when a part is absent and
	/// when it is present with value zero, so check the position first.
	/// </summary>
	public ia32_locations()
	{
		num_prefixes   = 0;
		opcode_size    = 0;
		opcode_position= -1;
		disp_size      = 0;
		disp_position  = -1;
		imm_position   = -1;
		imm_size       = 0;
		modrm_position = -1;
		modrm_operand  = -1;
		modrm_byte     = 0;
		modrm_mod      = 0;
		modrm_rm       = 0;
		modrm_reg      = 0;
		sib_byte       = 0;
		sib_position   = -1;
		rex_position   = -1;
		rex_byte       = 0;
		rex_w          = 0;
		rex_r          = 0;
		rex_x          = 0;
		rex_b          = 0;
		address_size   = 0;
	}
}
}
