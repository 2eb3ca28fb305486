/*
 * Checks the Services registry: a plain Register makes an instance reachable by its own type and
 * its base classes but not by its interfaces, and registering a second instance of the same type
 * throws. Passing true also registers it under its interfaces, where a clash with an earlier
 * registration throws too.
 */
using System;
using Welralin.CommonUi;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class ServicesTests
    {
        interface IGreeter { }
        class BaseService { }
        class Service : BaseService, IGreeter { }
        class OtherService : IGreeter { }
        class ThirdService : IGreeter { }

        [Fact]
        public void AServiceIsFoundUnderItsBaseTypesAndOnlyOnRequestUnderItsInterfaces()
        {
            var service = new Service();
            Services.Register(service);

            Assert.Same(service, Services.Get<Service>());
            Assert.Same(service, Services.Get<BaseService>());
            Assert.Null(Services.Get<IGreeter>());
            Assert.Throws<ArgumentException>(() => Services.Register(new Service()));

            var other = new OtherService();
            Services.Register(other, true);
            Assert.Same(other, Services.Get<IGreeter>());
            Assert.Throws<ArgumentException>(() => Services.Register(new ThirdService(), true));
        }
    }
}
