/**
 *  PVM Execution Engine.
 * 
 * The PVM is the core game engine driving ADVG play.
 */

/*
 * Program format (the bytes given to Pvm.loadProgram). All integers are 32-bit little-endian.
 *   magic: 4 bytes 'P','V','M','1'
 *   int32 N: number of string constants; then N times: int32 byte length + that many UTF-8 bytes.
 *            Constants are referred to by index 0..N-1 (getConstantString).
 *   int32 C: code length in bytes; then C bytes of code. Addresses are byte offsets from the start of the code.
 *   Nothing may follow the code.
 *
 * Opcodes (one byte; an operand is an int32 LE right after the opcode). Execution starts at address 0.
 *   0x00 END          stop; execute returns 2 (and returns 2 again on every later execute)
 *   0x01 PUSH v       push v
 *   0x02 POP          pop and discard
 *   0x03 DUP          push a copy of the top
 *   0x10 ADD, 0x11 SUB, 0x12 MUL, 0x13 DIV, 0x14 MOD
 *                     pop b, pop a, push a op b (DIV/MOD truncate toward zero, as C#)
 *   0x20 EQ, 0x21 NE, 0x22 LT, 0x23 LE, 0x24 GT, 0x25 GE
 *                     pop b, pop a, push 1 if a op b else 0
 *   0x26 NOT          pop a, push a == 0 ? 1 : 0
 *   0x30 JMP addr     jump to addr
 *   0x31 JZ addr      pop; jump to addr if it is 0
 *   0x32 JNZ addr     pop; jump to addr if it is not 0
 *   0x40 CALL n       call external function n (ext.executeExternalFunction(vm, n)); n is the index in
 *                     ScriptController's FUNCTION_ID order (API_MESSAGE = 0, ...). Arguments are pushed in
 *                     order before the CALL; the function pops them (last argument first) and may push results.
 *                     If it calls vm.irq(code) (code != 0), execute returns code once the function returns,
 *                     and the next execute continues after the CALL.
 *   Running off the end of the code is an error, so programs end with END.
 *
 * Example: message "Hello" said by "Alice" (API_MESSAGE pops name, then text), then stop:
 *   constants: 0 "Hello", 1 "Alice"
 *   code: 01 00000000  01 01000000  40 00000000  00
 *         PUSH 0       PUSH 1       CALL 0       END
 */

using System.Security.Cryptography;

using UnityEngine;

using pvm;
namespace pvm {
  /// <summary>
  /// id is the operand of CALL, taken unchecked from the code; the implementer must handle any
  /// value.
  /// </summary>
  public interface PVMExternalFunction {
    /** Executes an external function. */
    void executeExternalFunction(Pvm vm, int id);
  }
  /** A stack machine on ints running one program (see the format at the top of this file). */
  public class Pvm {
    /// <summary>
    /// Opcode byte values; they must match the program format described at the top of this file.
    /// </summary>
    const int END = 0x00, PUSH = 0x01, POP = 0x02, DUP = 0x03;
    const int ADD = 0x10, SUB = 0x11, MUL = 0x12, DIV = 0x13, MOD = 0x14;
    const int EQ = 0x20, NE = 0x21, LT = 0x22, LE = 0x23, GT = 0x24, GE = 0x25, NOT = 0x26;
    const int JMP = 0x30, JZ = 0x31, JNZ = 0x32, CALL = 0x40;

    private int[] stack;
    private readonly int stackSize;
    private int sp;
    private string[] constants;
    private byte[] code;
    private int pc;
    // Kept in fields (not locals) because an external function may call execute again on this VM.
    private int pendingIrq;
    private bool released;

    public Pvm(int stackSize) {
      // The stack never grows; its size is fixed here and reused after release.
      if (stackSize <= 0) throw fail("stack size must be positive: " + stackSize);
      this.stackSize = stackSize;
      stack = new int[stackSize];
    }

    /** Loads a program (bytes[offset .. offset+length)) and resets the position and the stack. */
    public void loadProgram(byte[] bytes, int offset, int length) {
      if (bytes == null || offset < 0 || length < 0 || offset + length > bytes.Length)
        throw fail("program range out of the given bytes");
      // Every check below runs before any field is assigned, so a failed load leaves the previous
      // program untouched.
      int p = offset, end = offset + length;
      if (length < 4 || bytes[p] != 'P' || bytes[p + 1] != 'V' || bytes[p + 2] != 'M' || bytes[p + 3] != '1')
        throw fail("bad header: magic 'PVM1' expected");
      p += 4;
      int n = readInt(bytes, ref p, end);
      if (n < 0) throw fail("bad header: negative constant count " + n);
      string[] strs = new string[n];
      for (int i = 0; i < n; i++) {
        int len = readInt(bytes, ref p, end);
        // Compared as len > end - p rather than p + len > end, so a huge length cannot overflow
        // the sum.
        if (len < 0 || len > end - p) throw fail("truncated program: constant " + i);
        strs[i] = System.Text.Encoding.UTF8.GetString(bytes, p, len);
        p += len;
      }
      int c = readInt(bytes, ref p, end);
      if (c < 0 || c > end - p) throw fail("truncated program: code of " + c + " bytes");
      if (p + c != end) throw fail("bad program: " + (end - p - c) + " bytes after the code");
      code = new byte[c];
      System.Array.Copy(bytes, p, code, 0, c);
      // release drops the stack, so it is allocated again with the original size.
      if (stack == null) stack = new int[stackSize];   // released before
      constants = strs;
      pc = 0;
      sp = 0;
      pendingIrq = 0;
      released = false;
    }

    /**
     * Runs until END (returns 2) or until an external function calls irq(code) (returns code right after that
     * function returns; the next execute continues after its CALL). If, during an external call, a nested
     * execute on this VM ran and the program was released, this frame returns 0 without running further.
     * After release, execute returns 2.
     */
    public int execute(PVMExternalFunction ext) {
      // A stale irq from an earlier run must not end this one at its first CALL.
      pendingIrq = 0;
      if (released) return 2;
      if (code == null) throw fail("no program loaded");
      while (true) {
        if (pc < 0 || pc >= code.Length) throw fail("ran off the end of the code at " + pc);
        int at = pc;
        int op = code[pc++];
        switch (op) {
          // pc stays on END, so every later execute stops here again and returns 2.
          case END: pc = at; return 2;
          case PUSH: push(readInt(code, ref pc, code.Length)); break;
          case POP: pop(); break;
          case DUP: { int a = pop(); push(a); push(a); break; }
          case ADD: case SUB: case MUL: case DIV: case MOD:
          case EQ: case NE: case LT: case LE: case GT: case GE: {
            int b = pop(), a = pop();
            push(binary(op, a, b));
            break;
          }
          case NOT: push(pop() == 0 ? 1 : 0); break;
          case JMP: case JZ: case JNZ: {
            // The target is read and range-checked before JZ/JNZ pop, so a bad target throws even
            // when the jump would not be taken.
            int addr = readInt(code, ref pc, code.Length);
            if (addr < 0 || addr >= code.Length) throw fail("jump outside the code to " + addr + " at " + at);
            bool jump = op == JMP || (op == JZ ? pop() == 0 : pop() != 0);
            if (jump) pc = addr;
            break;
          }
          case CALL: {
            int n = readInt(code, ref pc, code.Length);
            ext.executeExternalFunction(this, n);
            // A pending irq is checked before release, so it wins when the function did both.
            if (pendingIrq != 0) return pendingIrq;
            // Returning at once avoids touching code that release set to null.
            if (released) return 0;
            break;
          }
          default: throw fail("unknown opcode 0x" + op.ToString("X2") + " at " + at);
        }
      }
    }

    public void push(int value) {
      // Overflow throws instead of growing; the size is the one given to the constructor.
      if (sp >= stack.Length) throw fail("stack overflow (size " + stack.Length + ")");
      stack[sp++] = value;
    }

    public int pop() {
      if (sp <= 0) throw fail("stack underflow");
      return stack[--sp];
    }

    public string getConstantString(int index) {
      if (index < 0 || index >= constants.Length)
        throw fail("constant index " + index + " out of range (" + constants.Length + " constants)");
      return constants[index];
    }

    /** Called by an external function: execute returns code (not 0) once the function returns. */
    public void irq(int code) {
      pendingIrq = code;
    }

    public void release() {
      released = true;
      code = null;
      constants = null;
      stack = null;
      sp = 0;
    }

    /** Writes the position and the stack (depth, then values from the bottom); not the program. */
    public void Save(System.IO.BinaryWriter bw) {
      // After release sp is 0, so only the position and a zero depth are written.
      bw.Write(pc);
      bw.Write(sp);
      for (int i = 0; i < sp; i++) bw.Write(stack[i]);
    }

    /** Reads what Save wrote; the same program must have been loaded with loadProgram first. */
    public void Load(System.IO.BinaryReader br) {
      // Also throws after release, since release clears code.
      if (code == null) throw fail("no program loaded");
      int newPc = br.ReadInt32(), depth = br.ReadInt32();
      if (newPc < 0 || newPc >= code.Length) throw fail("saved position " + newPc + " outside the code");
      if (depth < 0 || depth > stack.Length) throw fail("saved stack depth " + depth + " out of range");
      // pc and sp change only after every value was read, so a short stream leaves the position
      // and the depth as they were.
      for (int i = 0; i < depth; i++) stack[i] = br.ReadInt32();
      pc = newPc;
      sp = depth;
      pendingIrq = 0;
    }

    private static int binary(int op, int a, int b) {
      switch (op) {
        case ADD: return a + b;
        case SUB: return a - b;
        case MUL: return a * b;
        // C# throws DivideByZeroException here when b is 0, not the InvalidOperationException used
        // elsewhere.
        case DIV: return a / b;
        case MOD: return a % b;
        case EQ: return a == b ? 1 : 0;
        case NE: return a != b ? 1 : 0;
        case LT: return a < b ? 1 : 0;
        case LE: return a <= b ? 1 : 0;
        case GT: return a > b ? 1 : 0;
        // Only GE reaches the default, because execute calls this just for the binary opcodes.
        default: return a >= b ? 1 : 0;
      }
    }

    private static int readInt(byte[] b, ref int p, int end) {
      if (end - p < 4) throw fail("truncated program: int32 expected at " + p);
      // Little-endian: bytes 01 00 00 00 give 1. The shift by 24 sets the sign bit, so FF FF FF FF
      // gives -1.
      int v = b[p] | (b[p + 1] << 8) | (b[p + 2] << 16) | (b[p + 3] << 24);
      p += 4;
      return v;
    }

    private static System.InvalidOperationException fail(string message) {
      return new System.InvalidOperationException("PVM: " + message);
    }
  }
}
