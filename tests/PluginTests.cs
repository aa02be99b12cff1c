using Xunit;
using static DudeWheresMyBoat.DudeWheresMyBoatPlugin;

// The plugin keeps its state in statics: the tests run one at a time, each from a world-less frame
// with the plugin loaded as the example loads it, and each ends by destroying it.
public class PluginTests : IDisposable
{
    private const string World = "login VikingShip Cart";

    public PluginTests()
    {
        Program.Run("logout");
        Program.Start();
    }

    public void Dispose() => Program.Plugin.Destroy();

    private static string[] Play(params string[] lines)
    {
        foreach (var line in lines) Program.Run(line);
        return Program.Pins().ToArray();
    }

    [Fact]
    public void SettingsAreReadAtLoadAndTrackingOffAtLoadStaysOff()
    {
        Program.Plugin.Destroy();
        Directory.CreateDirectory("BepInEx/config");
        var path = "BepInEx/config/com.elvotia.dudewheresmyboat.cfg";
        File.WriteAllText(path, "[1 - General]\nEnabled = false\nTrackShips = false\nTrackCarts = false\nUpdateInterval = 1\n");
        Program.Start();
        File.Delete(path);
        Assert.Equal((false, false, false, 1f), (_Enabled.Value, _TrackShips.Value, _TrackCarts.Value, _UpdateInterval.Value));
        Assert.Empty(Play(World, "spawn c Cart 1 2", "set TrackCarts true", "set Enabled true", "wait 4"));
    }

    [Fact]
    public void EveryVehicleIsALivePin()
    {
        // The rock first puts the cart past the scan's first chunk: it is found only if the scan goes on.
        var pins = Play(World, "spawn x Rock 0 0", "spawn k Karve 1 1", "spawn l VikingShip 2 2", "spawn r Raft 3 3",
            "spawn h piece_harpoonlongboat 4 4", "spawn c Cart 5 5", "wait 3.1");
        Assert.Equal(new[] { "Karve (1, 0, 1) VikingShip", "Longship (2, 0, 2) VikingShip", "Raft (3, 0, 3) VikingShip",
            "Harpoon Longboat (4, 0, 4) VikingShip", "Cart (5, 0, 5) Cart" }, pins);
        Assert.Equal(pins[..4].Select(pin => pin.Replace("(2, 0, 2)", "(9, 0, 8)")), Play("move l 9 8", "destroy c", "wait 0.02"));
    }

    [Fact]
    public void IconsAreAppendedOnEachNewMinimapFromThePrefabPieces()
    {
        int builtIn = Enum.GetValues<Minimap.PinType>().Length;
        Play("login", "wait 0.1");
        Assert.Equal(builtIn, Minimap.instance.m_icons.Count);
        foreach (var world in new[] { 1, 2 })
        {
            var pins = Play("logout", "wait 0.1", World, "spawn s Raft 1 2", "spawn c Cart 3 4", "wait 3.1");
            Assert.Equal(builtIn + 2, Minimap.instance.m_icons.Count);
            Assert.Equal(new[] { "Raft (1, 0, 2) VikingShip", "Cart (3, 0, 4) Cart" }, pins);
        }
    }

    [Fact]
    public void SettingsChangedWhilePlayingTakeEffectAtTheNextRefresh()
    {
        // The new interval takes effect after the current wait of 3 seconds.
        Play(World, "spawn s Karve 1 1", "spawn c Cart 2 2", "set UpdateInterval 1", "wait 3.1");
        Assert.Equal(new[] { "Cart (2, 0, 2) Cart" }, Play("set TrackShips false", "wait 1"));
        Assert.Equal(new[] { "Karve (1, 0, 1) VikingShip" }, Play("set TrackShips true", "set TrackCarts false", "wait 1"));
        Assert.Equal(new[] { "Karve (1, 0, 1) VikingShip" }, Play("set Enabled false", "set TrackCarts true", "move s 7 7", "wait 1"));
        Assert.Equal(new[] { "Karve (7, 0, 7) VikingShip" }, Play("set Enabled true", "wait 0.02"));
    }

    [Fact]
    public void PinsAreDroppedWithTheMinimapAndRemovedWithThePlugin()
    {
        Play(World, "spawn s Karve 1 1", "wait 3.1");
        // The same world on a new minimap: the pins of the old one are dropped and made anew here.
        Minimap.instance = null;
        Play("wait 0.1");
        Minimap.instance = new Minimap();
        Assert.Equal(new[] { "Karve (1, 0, 1) VikingShip" }, Play("wait 0.02"));
        Program.Plugin.Destroy();
        Assert.Empty(Program.Pins());
    }
}
