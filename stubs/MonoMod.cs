// Replacement for MonoMod's HookEndpointManager, for methods that return nothing: a hook takes
// orig, then the instance and the arguments. Lib.Harmony patches the hooked method, so direct and
// reflected calls both run the hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    // Named by the plugin's usings only.
    public class Hook { }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static readonly Harmony harmony = new Harmony(nameof(HookEndpointManager));

        static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // Set while orig runs the method's own body, so the prefix lets that call through.
        [ThreadStatic]
        static MethodBase runningOwnBody;

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            methodHooks.Add(hookDelegate);
        }

        // Delegates are equal when they wrap the same method on the same target.
        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
            {
                methodHooks.Remove(hookDelegate);
            }
        }

        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (runningOwnBody == __originalMethod || hooks[__originalMethod].Count == 0)
            {
                runningOwnBody = null;
                return true;
            }
            Run(__originalMethod, hooks[__originalMethod].Count - 1, __originalMethod.IsStatic ? __args : __args.Prepend(__instance).ToArray());
            return false;
        }

        // Runs hook i, whose orig runs hook i - 1 or, below the first, the method's own body.
        static void Run(MethodBase method, int i, object[] args)
        {
            if (i < 0)
            {
                runningOwnBody = method;
                method.Invoke(method.IsStatic ? null : args[0], method.IsStatic ? args : args.Skip(1).ToArray());
                return;
            }
            Delegate hookDelegate = hooks[method][i];
            Type origType = hookDelegate.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
            hookDelegate.DynamicInvoke(args.Prepend(Orig(origType, origArgs => Run(method, i - 1, origArgs))).ToArray());
        }

        // Makes a delegate of the orig type that boxes its arguments for next.
        static Delegate Orig(Type origType, Action<object[]> next)
        {
            MethodInfo invoke = origType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            Expression call = Expression.Invoke(Expression.Constant(next), Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object)))));
            return Expression.Lambda(origType, call, parameters).Compile();
        }
    }
}
