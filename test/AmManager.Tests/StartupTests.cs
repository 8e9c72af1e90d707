/*
 * Checks that the test module starts and that a position service can store a row and then return
 * it by the id it was given.
 */
using System.Threading.Tasks;
using AmManager.BaseData.App;
using Jalrinix.AmManager.BaseData.dto;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    public class StartupTests : AmManagerTestBase
    {
        [Fact]
        public async Task The_module_starts_and_a_service_stores_a_row_and_reads_it_back()
        {
            var created = await CallAsync<PositionAppService, PositionDto>(s => s.CreateAsync(new PositionDto { Name = "Plant A" }));

            // Looks up the row by the Id that creation returned, so the assertion depends on that
            // record being found again.
            var read = await CallAsync<PositionAppService, PositionDto>(s => s.GetAsync(created.Id));

            Assert.Equal("Plant A", read.Name);
        }
    }
}
