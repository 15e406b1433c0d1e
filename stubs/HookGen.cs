// Stand-in for MonoMod's HookGen (the On. and IL. members that the mod hooks) and MonoMod.Cil, on Lib.Harmony.
using HarmonyLib;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using System.Linq.Expressions;
using System.Reflection;

public class Hook<T> {
  internal Delegate hooks;
  public static Hook<T> operator +(Hook<T> hook, Delegate added) => new() { hooks = Delegate.Combine(hook?.hooks, added) };
  public static Hook<T> operator -(Hook<T> hook, Delegate removed) => new() { hooks = Delegate.Remove(hook?.hooks, removed) };
}

internal static class HookChain {
  // The body as orig inside the hooks, the last added outermost.
  public static T Run<T>(this Hook<T> hook, T orig) {
    var parameters = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
    foreach (Delegate added in hook?.hooks?.GetInvocationList() ?? new Delegate[0]) {
      orig = Expression.Lambda<T>(Expression.Invoke(Expression.Constant(added), parameters.Prepend<Expression>(Expression.Constant(orig))), parameters).Compile();
    }
    return orig;
  }
}

namespace On {
  // The hooks that several classes have alike.
  public class Hooks<T> {
    public delegate void orig_ctor(T self, AbstractCreature abstractCreature, World world);
    public delegate void orig_Update(T self);
    public delegate CreatureTemplate.Relationship orig_IUseARelationshipTracker_UpdateDynamicRelationship(T self, RelationshipTracker.DynamicRelationship dRelation);
    public static Hook<orig_ctor> ctor;
    public static Hook<orig_Update> Update;
    public static Hook<orig_IUseARelationshipTracker_UpdateDynamicRelationship> IUseARelationshipTracker_UpdateDynamicRelationship;
  }

  public static class RainWorld {
    public delegate void orig_OnModsInit(global::RainWorld self);
    public static Hook<orig_OnModsInit> OnModsInit;
  }

  public static class FAtlasManager {
    public delegate void orig_AddAtlas(global::FAtlasManager self, FAtlas atlas);
    public static Hook<orig_AddAtlas> AddAtlas;
  }

  public class Player : Hooks<global::Player> {
    public new delegate void orig_Update(global::Player self, bool eu);
    public static new Hook<orig_Update> Update;
  }

  public class PlayerGraphics : Hooks<global::PlayerGraphics> {
    public new delegate void orig_ctor(global::PlayerGraphics self, PhysicalObject ow);
    public delegate void orig_InitiateSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    public delegate void orig_DrawSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    public delegate void orig_AddToContainer(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
    public static new Hook<orig_ctor> ctor;
    public static Hook<orig_InitiateSprites> InitiateSprites;
    public static Hook<orig_DrawSprites> DrawSprites;
    public static Hook<orig_AddToContainer> AddToContainer;
  }

  public class LizardAI : Hooks<global::LizardAI> { }
  public class ScavengerAI : Hooks<global::ScavengerAI> { }
}

namespace IL {
  public static class Player {
    private static ILContext.Manipulator manipulator;

    public static event ILContext.Manipulator UpdateAnimation {
      add {
        // Each add replaces the one stored manipulator and patches again, while MonoMod keeps
        // every manipulator added with += as its own IL edit.
        manipulator = value;
        new Harmony("IL.Player").Patch(typeof(global::Player).GetMethod("UpdateAnimation"), transpiler: new(typeof(Player), nameof(Transpiler)));
      }
      // Removing does nothing here, whereas MonoMod's -= takes the IL edit off again.
      remove { }
    }

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
      var originals = instructions.ToList();
      var cecil = originals.Select(i => ILContext.Create(ILContext.cecilCodes[i.opcode.Value], i.operand)).ToList();
      ILContext il = new() { Instrs = cecil.ToList() };
      manipulator(il);
      return il.Instrs.Select(i => cecil.Contains(i) ? originals[cecil.IndexOf(i)] : i.Operand as CodeInstruction
        ?? new((System.Reflection.Emit.OpCode)typeof(System.Reflection.Emit.OpCodes).GetField(i.OpCode.Code.ToString()).GetValue(null)));
    }
  }
}

namespace MonoMod.Cil {
  public class ILContext {
    public delegate void Manipulator(ILContext il);
    internal List<Instruction> Instrs;
    internal static Dictionary<short, OpCode> cecilCodes = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

    internal static Instruction Create(OpCode opcode, object operand) {
      var instruction = Instruction.Create(OpCodes.Nop);
      (instruction.OpCode, instruction.Operand) = (opcode, operand);
      return instruction;
    }
  }

  /// <summary>
  /// Only After exists here; MonoMod's MoveType also has Before and AfterLabel.
  /// </summary>
  public enum MoveType { After }

  public class ILCursor(ILContext context) {
    private int index;
    public Instruction Prev => context.Instrs[index - 1];
    public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) => TryGotoNext(moveType, predicates) ? this : throw new KeyNotFoundException();

    public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
      // Here every predicate is tested against one single instruction and moveType is ignored,
      // while MonoMod's GotoNext matches the predicates one by one against consecutive
      // instructions.
      int found = context.Instrs.FindIndex(index, instr => predicates.All(predicate => predicate(instr)));
      if (found >= 0) index = found + 1;
      return found >= 0;
    }

    public void Emit(OpCode opcode) => context.Instrs.Insert(index++, ILContext.Create(opcode, null));
    public void EmitDelegate<T>(T cb) where T : Delegate => context.Instrs.Insert(index++, ILContext.Create(OpCodes.Call, CodeInstruction.CallClosure(cb)));
  }

  public static class ILPatternMatchingExt {
    public static bool MatchLdsfld<T>(this Instruction instr, string name) => instr.Match<T>(OpCodes.Ldsfld, name);
    public static bool MatchCall<T>(this Instruction instr, string name) => instr.Match<T>(OpCodes.Call, name);
    private static bool Match<T>(this Instruction instr, OpCode opcode, string name) =>
      instr.OpCode == opcode && instr.Operand is MemberInfo member && member.DeclaringType == typeof(T) && member.Name == name;
  }
}
