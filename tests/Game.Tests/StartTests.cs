/*
 * Boots the whole program and advances the engine clock to follow a new player from the loader
 * through the title and the selection into the dungeon, checking the level name after each
 * command.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void A_new_player_goes_from_the_loader_through_the_title_and_the_selection_to_the_dungeon() => Isolated.Run(() =>
    {
        Program.Boot();
        // Seventeen seconds give the loader time to reach the title screen.
        EngineHost.RunSeconds(17);
        Assert.Equal("title-screen", APIGateway.UnityLevelName());
        Program.Command("click basic3d");
        EngineHost.RunSeconds(1);
        Assert.Equal("gameselection", APIGateway.UnityLevelName());
        Program.Command("lookat ok");
        EngineHost.RunSeconds(3);
        Assert.Equal("dungeon", APIGateway.UnityLevelName());
        // offline, the level is drawn afresh, not the one the selection showed
        Assert.Equal(0, GameState.retrn("#seed"));
    });
}
