using System.Linq;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Xunit;

namespace Noah.Tests
{
    public class ConnectionTests : HostFixture
    {
        [Fact]
        public void ConnectShowsTheHostsCurrentPatient()
        {
            var database = Helper.CreateDatabase();

            Assert.Equal(ConnectionResult.Success, database.Connect());
            Assert.Equal("Ada", database.SelectedClient.FirstName);
            Assert.Equal("Lovelace", database.SelectedClient.LastName);
        }
    }
}
