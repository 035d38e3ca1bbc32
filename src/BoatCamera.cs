/*
 * Lets the game camera choose the boat for its zoom from passengers as well as the helmsman, by
 * swapping the camera's ship lookup for one that also checks attachment and footing.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace SailingProgression;

public static class BoatCamera
{
    /// <summary>
    /// Tries the steered ship first, then the ship that owns the attach point, then the ship
    /// underfoot.
    /// </summary>
    public static Ship CameraShip(Player player)
    {
        var controlled = player.GetControlledShip();
        if (controlled)
            return controlled;

        return player.IsAttachedToShip() && player.GetAttachPoint()
            ? player.GetAttachPoint().GetComponentInParent<Ship>()
            : player.GetStandingOnShip();
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    private static class PassengerZoom
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var original = AccessTools.Method(typeof(Player), nameof(Player.GetControlledShip));
            var replacement = AccessTools.Method(typeof(BoatCamera), nameof(BoatCamera.CameraShip));
            var replaced = 0;
            foreach (var instruction in instructions)
            {
                // The static CameraShip takes the Player as its first argument, so it uses the
                // same stack value the instance call did.
                if (instruction.Calls(original))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = replacement;
                    replaced++;
                }
                yield return instruction;
            }
            // Any number of matching calls other than one aborts the patch with an error.
            if (replaced != 1)
                throw new System.InvalidOperationException("Unsupported camera code: expected one boat zoom selection.");
        }
    }
}
