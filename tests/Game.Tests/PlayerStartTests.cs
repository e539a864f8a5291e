/*
 * Drives the player through input alone. Holding forward for one second must carry it 4 to 5.5
 * units along z, and a jump must lift it off the ground within 0.2 s. After another 1.5 s it must
 * be grounded again at its starting height.
 */
using UnityEngine;
using Xunit;

// Issue: the game's core starts; the player walks, jumps and lands through PlayerController.
public class PlayerStartTests
{
    [Fact]
    public void PlayerWalksForwardJumpsAndLands()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        Assert.True(player.IsGrounded());
        Vector3 start = player.transform.position;

        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(1f);
        StandIn.Release("Player/Move");
        Assert.InRange(player.transform.position.z - start.z, 4f, 5.5f);

        StandIn.Press("Player/Jump");
        StandIn.Run(0.2f);
        Assert.False(player.IsGrounded());
        Assert.True(player.transform.position.y > start.y + 0.2f);

        StandIn.Run(1.5f);
        Assert.True(player.IsGrounded());
        Assert.Equal(start.y, player.transform.position.y, 2);
        Assert.Empty(StandIn.Exceptions);
    }
}
