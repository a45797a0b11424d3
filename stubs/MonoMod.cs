// Replacement for MonoMod's HookEndpointManager, handing on to Harmony. A hook is given the
// original as an Action<T> and the instance; its call of the original runs the method's own body.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        static readonly Dictionary<MethodBase, Delegate> hooks = new Dictionary<MethodBase, Delegate>();
        [ThreadStatic] static bool callingOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            // A second hook on the same method replaces the first here, unlike MonoMod, where
            // hooks on one method stack.
            hooks[method] = hook;
            harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out var added) && added.Equals(hook))
            {
                hooks.Remove(method);
                harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
            }
        }

        static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (callingOriginal)
            {
                callingOriginal = false;
                return true;
            }
            var hook = hooks[__originalMethod];
            var orig = typeof(HookEndpointManager).GetMethod(nameof(Original), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(__originalMethod.DeclaringType).Invoke(null, new object[] { __originalMethod });
            hook.DynamicInvoke(orig, __instance);
            return false;
        }

        static Action<T> Original<T>(MethodBase method) => self =>
        {
            callingOriginal = true;
            method.Invoke(self, null);
        };
    }
}
