/*
 * Checks loading and unloading. The sailing skill is registered with a 32-pixel icon, the settings
 * start at 40, 30 and 1, and Harmony patches exist only while the plugin is loaded. Keys present
 * in the BepInEx config file override the defaults.
 */
using HarmonyLib;

namespace Tests;

public class PluginTests
{
    private static (float, float, float) Settings(Plugin plugin) =>
        (plugin.MaximumSpeedBonus.Value, plugin.MaximumEnduranceBonus.Value, plugin.ExperienceMultiplier.Value);

    [Fact]
    public void LoadingRegistersTheSkillAndSettingsAndUnloadingUnpatches()
    {
        using (var game = new Game())
        {
            var skill = Jotunn.Managers.SkillManager.Instance.GetSkill("selbedor.sailingprogression.sailing");
            Assert.Equal(("Sailing", 32f, 32), (skill.Name, skill.Icon.rect.width, skill.Icon.texture.height));
            Assert.Equal((40f, 30f, 1f), Settings(game.Plugin));
            Assert.True(Harmony.HasAnyPatches(Plugin.Id));
        }
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));

        var file = Directory.CreateDirectory("BepInEx/config").FullName + $"/{Plugin.Id}.cfg";
        // Only two keys are written, so the endurance bonus keeps its default of 30.
        File.WriteAllText(file, "[Bonuses]\nMaximum Speed Bonus = 20\n[Progression]\nSailing XP Multiplier = 2.5\n");
        using (var game = new Game())
            Assert.Equal((20f, 30f, 2.5f), Settings(game.Plugin));
        File.Delete(file);
    }
}
