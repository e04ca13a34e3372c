/*
 * Tests for a small stack machine, Pvm. Each test builds a program with Asm.Code, turns it into
 * bytes, loads it, and runs execute with an Ext stub that records each external call id. The tests
 * pin down several behaviours: operand order, jumps, external calls, suspension through irq and
 * resumption, nested execute on the same machine, save and load of a running machine, strict
 * program loading, and the error messages for bad programs. Throughout, execute returning 2 is
 * taken to mean the program reached END; a suspended run instead returns the value passed to irq.
 */
using System;
using System.Collections.Generic;
using System.IO;
using pvm;
using Xunit;

public class PvmTests {
  /// <summary>
  /// Adds every id to Calls before calling the optional Fn, so the call order can be checked even
  /// when Fn is null.
  /// </summary>
  sealed class Ext : PVMExternalFunction {
    public Action<Pvm, int> Fn;
    public readonly List<int> Calls = new List<int>();
    public void executeExternalFunction(Pvm vm, int id) { Calls.Add(id); Fn?.Invoke(vm, id); }
  }

  /// <summary>
  /// Loads the whole byte array from offset 0. The default stack size of 64 values is far more than
  /// these programs need; BadProgramThrows lowers it to 2 to make overflow reachable.
  /// </summary>
  static Pvm Load(Asm.Code c, int stackSize = 64) {
    byte[] b = c.ToBytes();
    var vm = new Pvm(stackSize);
    vm.loadProgram(b, 0, b.Length);
    return vm;
  }

  // Pops the whole stack and checks it held exactly these values (bottom first).
  static void AssertStack(Pvm vm, params int[] bottomToTop) {
    // pop returns the top value first, so expected values are compared from the last one down. A
    // final pop must then throw, which proves nothing else was left on the stack.
    for (int i = bottomToTop.Length - 1; i >= 0; i--) Assert.Equal(bottomToTop[i], vm.pop());
    Assert.Throws<InvalidOperationException>(() => vm.pop());
  }

  /// <summary>
  /// Runs with a stub that does nothing and requires END to be reached. The machine is returned so
  /// its stack can still be checked.
  /// </summary>
  static Pvm RunToEnd(Asm.Code c) {
    var vm = Load(c);
    Assert.Equal(2, vm.execute(new Ext()));
    return vm;
  }

  /// <summary>
  /// a is pushed first and b second, so b is on top. DIV and MOD truncate toward zero, as C# does:
  /// -7 / 2 gives -3 and -7 % 3 gives -1.
  /// </summary>
  [Theory]
  [InlineData(Asm.ADD, 7, 3, 10)]
  [InlineData(Asm.SUB, 7, 3, 4)]
  [InlineData(Asm.MUL, 7, -3, -21)]
  [InlineData(Asm.DIV, 7, 2, 3)]
  [InlineData(Asm.DIV, -7, 2, -3)]
  [InlineData(Asm.MOD, 7, 3, 1)]
  [InlineData(Asm.MOD, -7, 3, -1)]
  public void ArithmeticPopsBThenA(byte op, int a, int b, int expected) {
    AssertStack(RunToEnd(new Asm.Code().Push(a).Push(b).Op(op).End()), expected);
  }

  [Theory]
  [InlineData(Asm.DIV)]
  [InlineData(Asm.MOD)]
  public void DivisionByZeroThrows(byte op) {
    // The divisor on top is 0. The expected exception is DivideByZeroException, not the
    // InvalidOperationException used for bad programs.
    var vm = Load(new Asm.Code().Push(1).Push(0).Op(op).End());
    Assert.Throws<DivideByZeroException>(() => vm.execute(new Ext()));
  }

  // expected results of (1 op 2), (2 op 2), (3 op 2)
  [Theory]
  [InlineData(Asm.EQ, 0, 1, 0)]
  [InlineData(Asm.NE, 1, 0, 1)]
  [InlineData(Asm.LT, 1, 0, 0)]
  [InlineData(Asm.LE, 1, 1, 0)]
  [InlineData(Asm.GT, 0, 0, 1)]
  [InlineData(Asm.GE, 0, 1, 1)]
  public void Comparisons(byte op, int lt, int eq, int gt) {
    var c = new Asm.Code();
    // Each round leaves one 0-or-1 result on the stack, so the stack ends as (lt, eq, gt). For LT
    // this is 1<2 → 1, 2<2 → 0, 3<2 → 0.
    foreach (int a in new[] { 1, 2, 3 }) c.Push(a).Push(2).Op(op);
    AssertStack(RunToEnd(c.End()), lt, eq, gt);
  }

  /// <summary>
  /// Only 0 becomes 1. Every other value, negative values included, becomes 0.
  /// </summary>
  [Theory]
  [InlineData(0, 1)]
  [InlineData(1, 0)]
  [InlineData(-5, 0)]
  public void Not(int a, int expected) {
    AssertStack(RunToEnd(new Asm.Code().Push(a).Op(Asm.NOT).End()), expected);
  }

  [Fact]
  public void DupAndPop() {
    // Trace: 1, 2 → Dup gives 1, 2, 2 → Push 3 → Pop removes 3 and leaves 1, 2, 2.
    AssertStack(RunToEnd(new Asm.Code().Push(1).Push(2).Dup().Push(3).Pop().End()), 1, 2, 2);
  }

  [Theory]
  [InlineData(Asm.JZ, 0, true)]
  [InlineData(Asm.JZ, 5, false)]
  [InlineData(Asm.JNZ, 5, true)]
  [InlineData(Asm.JNZ, -1, true)]
  [InlineData(Asm.JNZ, 0, false)]
  public void ConditionalJumpPopsAndBranches(byte op, int cond, bool taken) {
    // The 9 under the condition shows that the jump pops only the condition. When the branch is
    // taken, execution lands on label t and pushes 2; when it is not, it pushes 1 and stops at the
    // first End.
    var c = new Asm.Code().Push(9).Push(cond);
    c = op == Asm.JZ ? c.Jz("t") : c.Jnz("t");
    c.Push(1).End().Label("t").Push(2).End();
    AssertStack(RunToEnd(c), 9, taken ? 2 : 1);
  }

  [Fact]
  public void JmpForwardAndLoopBackward() {
    // 1, skip "100", then count up from 0 while the count is < 3
    var c = new Asm.Code().Push(1).Jmp("skip").Push(100).Label("skip")
      .Push(0).Label("top").Push(1).Op(Asm.ADD).Dup().Push(3).Op(Asm.LT).Jnz("top").End();
    // Trace: 1 is pushed and the jump skips 100. The count then goes 0 → 1; Dup and 1<3 give 1, so
    // JNZ loops back. This repeats until 3<3 gives 0 and execution falls through. The stack is
    // left with 1 and 3 because LT consumes the Dup copy.
    AssertStack(RunToEnd(c), 1, 3);
  }

  [Fact]
  public void CallPassesIdAndArgumentsLastFirstAndTakesResult() {
    var c = new Asm.Code();
    // Str returns an int that is pushed like any value and later passed to getConstantString as an
    // index.
    int hello = c.Str("Hello"), jp = c.Str("こんにちは");
    // Call 7 sees 10 and 3 on top and replaces them with 7, leaving hello untouched below. Call 8
    // consumes jp, so the final stack is hello, 7.
    c.Push(hello).Push(10).Push(3).Call(7).Push(jp).Call(8).End();
    var got = new List<string>();
    var ext = new Ext {
      Fn = (vm, id) => {
        // Arguments come off last-first: b is 3 and a is 10, so 7 is pushed back as the result.
        if (id == 7) { int b = vm.pop(), a = vm.pop(); vm.push(a - b); }
        else got.Add(vm.getConstantString(vm.pop()));
      }
    };
    var p = Load(c);
    Assert.Equal(2, p.execute(ext));
    Assert.Equal(new[] { 7, 8 }, ext.Calls);
    Assert.Equal(new[] { "こんにちは" }, got);
    AssertStack(p, hello, 7);
  }

  [Fact]
  public void IrqSuspendsAfterTheCallAndExecuteResumes() {
    // The stub raises irq(4 + id) only for ids 0 and 1. Call 9 therefore returns normally.
    var c = new Asm.Code().Push(1).Call(0).Push(2).Call(9).Push(3).Call(1).Push(4).End();
    var ext = new Ext { Fn = (vm, id) => { if (id < 2) vm.irq(4 + id); } };
    var p = Load(c);
    // execute stops right after call 0 returns and hands back the irq value, 4. Push 2 has not run
    // yet.
    Assert.Equal(4, p.execute(ext));
    Assert.Equal(new[] { 0 }, ext.Calls);
    Assert.Equal(5, p.execute(ext));          // call 9 did not irq, so it ran on to call 1
    Assert.Equal(new[] { 0, 9, 1 }, ext.Calls);
    // This run pushes 4 and reaches END.
    Assert.Equal(2, p.execute(ext));
    Assert.Equal(2, p.execute(ext));          // stays on END
    // Running again while on END makes no further external calls.
    Assert.Equal(3, ext.Calls.Count);
    AssertStack(p, 1, 2, 3, 4);
  }

  [Fact]
  public void ReentrantExecuteInsideCallRunsOnAndOuterFrameReturns() {
    // like CALLSCRIPT: irq, then a nested execute on the same VM from inside the external call
    var c = new Asm.Code().Call(0).Push(1).Call(1).Push(2).End();
    int nested = 0;
    var ext = new Ext();
    // The nested execute continues from the instruction after call 0. It pushes 1, makes call 1,
    // and is suspended by that call's irq(4). The outer execute then returns without running
    // anything more.
    ext.Fn = (vm, id) => { vm.irq(4); if (id == 0) nested = vm.execute(ext); };
    var p = Load(c);
    Assert.Equal(4, p.execute(ext));
    Assert.Equal(4, nested);
    Assert.Equal(new[] { 0, 1 }, ext.Calls);  // the outer frame did not continue past call 0
    AssertStack(p, 1);
    // Resuming runs Push 2 and reaches END. The earlier AssertStack already emptied the stack, so
    // only 2 remains.
    Assert.Equal(2, p.execute(ext));
    AssertStack(p, 2);
  }

  [Fact]
  public void ReentrantExecuteThatEndsAndReleasesStopsTheOuterFrame() {
    // the called script was the last statement: ScriptController runs this VM to END and releases it
    var c = new Asm.Code().Call(0).End();
    var ext = new Ext();
    // The inner run reaches END and then releases the machine. The outer execute returns 0 in that
    // case instead of the irq value.
    ext.Fn = (vm, id) => { vm.irq(4); Assert.Equal(2, vm.execute(ext)); vm.release(); };
    var p = Load(c);
    Assert.Equal(0, p.execute(ext));
    Assert.Equal(2, p.execute(ext));
    byte[] again = new Asm.Code().Push(5).End().ToBytes();
    p.loadProgram(again, 0, again.Length);    // a released VM takes a new program
    Assert.Equal(2, p.execute(ext));
    AssertStack(p, 5);
  }

  [Fact]
  public void SaveMidProgramThenLoadIntoNewVmResumes() {
    // Machine a stops after call 0 with 11 and 22 on its stack. Its saved state lets machine b
    // resume at Push 33. The Calls list is shared, so both machines' calls land in one list.
    var c = new Asm.Code().Push(11).Push(22).Call(0).Push(33).Call(1).End();
    var ext = new Ext { Fn = (vm, id) => vm.irq(4) };
    byte[] program = c.ToBytes();
    var a = new Pvm(64);
    a.loadProgram(program, 0, program.Length);
    Assert.Equal(4, a.execute(ext));
    var ms = new MemoryStream();
    a.Save(new BinaryWriter(ms));

    var b = new Pvm(64);
    b.loadProgram(program, 0, program.Length);
    // The state is read into a machine that already holds the same program. The test keeps this
    // order: loadProgram first, then Load.
    b.Load(new BinaryReader(new MemoryStream(ms.ToArray())));
    Assert.Equal(4, b.execute(ext));
    Assert.Equal(new[] { 0, 1 }, ext.Calls);
    Assert.Equal(2, b.execute(ext));
    AssertStack(b, 11, 22, 33);
  }

  [Fact]
  public void LoadProgramHonoursOffsetAndRejectsEveryTruncation() {
    var c = new Asm.Code();
    // A constant string makes the program longer, so cuts that fall inside the constant data are
    // also checked.
    c.Str("ab");
    byte[] prog = c.Push(5).End().ToBytes();
    // Three 0xEE bytes sit on each side of the program. A correct load must read exactly [3, 3 +
    // length).
    byte[] buf = new byte[prog.Length + 6];
    Array.Fill(buf, (byte)0xEE);
    prog.CopyTo(buf, 3);
    var vm = new Pvm(8);
    vm.loadProgram(buf, 3, prog.Length);
    Assert.Equal(2, vm.execute(new Ext()));
    AssertStack(vm, 5);
    // Every shorter length throws, and so does one extra byte, so the length must match the
    // program exactly.
    for (int len = 0; len < prog.Length; len++)
      Assert.Throws<InvalidOperationException>(() => new Pvm(8).loadProgram(buf, 3, len));
    Assert.Throws<InvalidOperationException>(() => new Pvm(8).loadProgram(buf, 3, prog.Length + 1));
  }

  [Fact]
  public void BadMagicThrows() {
    byte[] b = new Asm.Code().End().ToBytes();
    // Changes one header byte so that loading must fail with a message that mentions magic.
    b[3] = (byte)'2';
    var ex = Assert.Throws<InvalidOperationException>(() => new Pvm(8).loadProgram(b, 0, b.Length));
    Assert.Contains("magic", ex.Message);
  }

  [Theory]
  [InlineData("overflow", "stack overflow")]
  [InlineData("dup overflow", "stack overflow")]
  [InlineData("underflow", "stack underflow")]
  [InlineData("pop empty", "stack underflow")]
  [InlineData("unknown", "unknown opcode")]
  [InlineData("jump past end", "outside the code")]
  [InlineData("jump negative", "outside the code")]
  [InlineData("no END", "end of the code")]
  [InlineData("cut operand", "truncated")]
  public void BadProgramThrows(string fault, string message) {
    var c = new Asm.Code();  // no END unless the fault needs it; the error must come first
    switch (fault) {
      // With a stack size of 2, the third value overflows. Dup on two values overflows the same
      // way.
      case "overflow": c.Push(1).Push(2).Push(3); break;
      case "dup overflow": c.Push(1).Push(2).Dup(); break;
      case "underflow": c.Push(1).Op(Asm.ADD); break;
      case "pop empty": c.Pop(); break;
      case "unknown": c.Op(0x99); break;
      // The jump target lies outside the code, so the run fails before reaching End.
      case "jump past end": c.Op(Asm.JMP, 6).End(); break;
      case "jump negative": c.Push(0).Op(Asm.JZ, -1).End(); break;
      case "no END": c.Push(1); break;
      // PUSH is followed by two zero bytes and no END. This is too short for its operand, as the
      // expected message says.
      case "cut operand": c.Op(Asm.PUSH).Op(0).Op(0); break;
    }
    var vm = Load(c, stackSize: 2);
    var ex = Assert.Throws<InvalidOperationException>(() => vm.execute(new Ext()));
    Assert.Contains(message, ex.Message);
  }

  [Theory]
  [InlineData(-1)]
  [InlineData(2)]
  public void BadConstantIndexThrows(int index) {
    // Two constants give the valid indexes 0 and 1. -1 and 2 fall outside that range.
    var c = new Asm.Code();
    c.Str("a"); c.Str("b");
    var vm = Load(c.End());
    Assert.Throws<InvalidOperationException>(() => vm.getConstantString(index));
  }
}
