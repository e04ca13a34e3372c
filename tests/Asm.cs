using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>Builds PVM programs (format described at the top of src/scripts/pvm/pvm.cs) for tests.</summary>
public static class Asm {
  public const byte END = 0x00, PUSH = 0x01, POP = 0x02, DUP = 0x03;
  public const byte ADD = 0x10, SUB = 0x11, MUL = 0x12, DIV = 0x13, MOD = 0x14;
  public const byte EQ = 0x20, NE = 0x21, LT = 0x22, LE = 0x23, GT = 0x24, GE = 0x25, NOT = 0x26;
  public const byte JMP = 0x30, JZ = 0x31, JNZ = 0x32, CALL = 0x40;

  /// <summary>Fluent code builder: new Asm.Code().Push(1).Push(2).Op(Asm.ADD).End().ToBytes().</summary>
  public sealed class Code {
    readonly List<string> strings = new List<string>();
    /// <summary>
    /// BinaryWriter writes int32 operands little-endian, so every instruction with an operand takes
    /// 5 bytes. Push(1).Push(2).Op(ADD).End() gives a 12-byte body.
    /// </summary>
    readonly BinaryWriter code = new BinaryWriter(new MemoryStream());
    readonly Dictionary<string, int> labels = new Dictionary<string, int>();
    readonly List<(int at, string label)> fixups = new List<(int, string)>();

    /// <summary>Adds a string constant; returns its index.</summary>
    public int Str(string text) { strings.Add(text); return strings.Count - 1; }

    /// <summary>Emits one opcode byte (no operand).</summary>
    public Code Op(byte op) { code.Write(op); return this; }
    /// <summary>Emits an opcode followed by an int32 operand.</summary>
    public Code Op(byte op, int operand) { code.Write(op); code.Write(operand); return this; }

    public Code Push(int v) => Op(PUSH, v);
    public Code Pop() => Op(POP);
    public Code Dup() => Op(DUP);
    public Code Call(int fn) => Op(CALL, fn);
    public Code End() => Op(END);
    public Code Jmp(string label) => Jump(JMP, label);
    public Code Jz(string label) => Jump(JZ, label);
    public Code Jnz(string label) => Jump(JNZ, label);

    /// <summary>Marks the current address with a name (may be used before or after the jumps to it).</summary>
    public Code Label(string name) { labels.Add(name, (int)code.BaseStream.Length); return this; }

    /// <summary>
    /// The operand starts one byte after the opcode. It is written as 0 and patched in ToBytes,
    /// which is why a label may come after the jump.
    /// </summary>
    Code Jump(byte op, string label) { fixups.Add(((int)code.BaseStream.Length + 1, label)); return Op(op, 0); }

    /// <summary>The whole program: magic, constants, code.</summary>
    public byte[] ToBytes() {
      // ToArray returns a copy, so patching leaves the builder's stream as written and ToBytes can
      // be called again.
      byte[] body = ((MemoryStream)code.BaseStream).ToArray();
      foreach (var (at, label) in fixups) {
        if (!labels.TryGetValue(label, out int addr)) throw new InvalidOperationException("Asm: unknown label " + label);
        BinaryPrimitives.WriteInt32LittleEndian(body.AsSpan(at), addr);
      }
      var w = new BinaryWriter(new MemoryStream());
      w.Write(Encoding.ASCII.GetBytes("PVM1"));
      w.Write(strings.Count);
      // Each constant's length is its UTF-8 byte count, not its char count.
      foreach (string s in strings) { byte[] b = Encoding.UTF8.GetBytes(s); w.Write(b.Length); w.Write(b); }
      w.Write(body.Length);
      w.Write(body);
      return ((MemoryStream)w.BaseStream).ToArray();
    }
  }
}
