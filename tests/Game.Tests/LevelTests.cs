using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : GameTest
    {
        [Fact]
        public void Smoke()
        {
            var rig = LevelRig.Build();
            LevelRig.RunSeconds(5);
            Assert.True(Engine.exceptions.Count == 0, string.Join("\n----\n", Engine.exceptions.Take(6)));
            Assert.NotNull(LevelRig.player);
        }
    }
}
