/*
 * Tests FlowCatalog as a typed store: the entries a new catalog is seeded with, add, update, find
 * and delete by name and by Guid, the error for a type without a list, and the named object slots
 * that ClearAll empties together with every list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.BinMap;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Flow;
using Xunit;

namespace Ixvotor.Core.Tests.Model
{
    public class CatalogStoreTests
    {
        [Fact]
        public void NewCatalogIsSeededWithSlotsSchedulersAndDefaultBins()
        {
            // A new catalog holds 16 TcpInfo entries numbered 1 to 16, 13 schedulers with MAINFLOW
            // at index 5, and the default pass and fail hard bins in that order.
            var catalog = new FlowCatalog();

            Assert.Equal(Enumerable.Range(1, 16), catalog.GetAll<TcpInfo>().Select(t => t.No));
            Assert.Equal(13, catalog.GetAll<SchedulerInfo>().Count);
            Assert.Equal("MAINFLOW", catalog.GetAll<SchedulerInfo>()[5].Name);
            Assert.Equal(new[] { "DEFAULT_HARD_PASS_BIN", "DEFAULT_HARD_FAIL_BIN" }, catalog.GetAll<HardBinInfo>().Select(t => t.Name));
            Assert.Equal(BinType.FAIL, catalog.GetDefaultFailSoftBin().HardBin.BinType);
            Assert.Equal("DEFAULT_SOFT_PASS_BIN", catalog.GetDefaultPassSoftBin().Name);
        }

        [Fact]
        public void StoreAddsUpdatesFindsAndDeletesByNameAndGuid()
        {
            var catalog = new FlowCatalog();
            var vdd = new VariableInfo("Vdd", 1.2);
            catalog.Add(vdd);
            // Adding an item whose name already exists throws DuplicateNameException.
            Assert.Throws<DuplicateNameException>(() => catalog.Add(vdd));

            // A matching Guid updates the stored instance in place, so GetByGuid still returns
            // vdd, now holding 2.5. The next "vdd" has a new Guid and is stored as a second entry.
            // This is why GetByName, which ignores case, returns 2.5 and DeleteByName removes 2.
            catalog.AddOrUpdate(new VariableInfo("Vdd", 2.5) { Guid = vdd.Guid });
            catalog.AddOrUpdate(new VariableInfo("vdd", 3));
            Assert.Equal(2.5m, catalog.GetByName<VariableInfo>("VDD").Value);
            Assert.Same(vdd, catalog.GetByGuid<VariableInfo>(vdd.Guid));
            Assert.True(catalog.Exists<VariableInfo>("vDD"));

            Assert.Equal(2, catalog.DeleteByName(new VariableInfo("VDD", 0)));
            catalog.Update(new[] { new VariableInfo("A", 1), new VariableInfo("B", 2) });
            // DeleteByGuid removes only the item with that Guid, leaving B.
            Assert.Equal(1, catalog.DeleteByGuid(catalog.GetByName<VariableInfo>("A")));
            Assert.Equal(new[] { "B" }, catalog.GetAll<VariableInfo>().Select(t => t.Name));
            catalog.Clear<VariableInfo>();
            Assert.Empty(catalog.GetEnumerable<VariableInfo>());
        }

        [Fact]
        public void TypesWithoutStorableHaveNoList()
        {
            var catalog = new FlowCatalog();

            // A type the catalog keeps no list for throws KeyNotFoundException instead of
            // returning an empty list.
            Assert.Throws<KeyNotFoundException>(() => catalog.GetAll<IxvotorCodeTestCaseInfo>());
        }

        [Fact]
        public void NamedObjectsAreSharedUntilRemovedOrClearAll()
        {
            var catalog = new FlowCatalog();
            catalog.SetObject("WORKING_FOLDER", "/tmp/a");
            // A second SetObject under the same name replaces the value.
            catalog.SetObject("WORKING_FOLDER", "/tmp/b");
            catalog.SetObject("WAFER_INFORMATION", new List<int> { 1 });
            Assert.Equal("/tmp/b", catalog.GetObject<string>("WORKING_FOLDER"));
            // Asking for a string when a List is stored returns null rather than throwing.
            Assert.Null(catalog.GetObject<string>("WAFER_INFORMATION"));

            catalog.RemoveObject(name => name.StartsWith("WORKING"));
            Assert.Null(catalog.GetObject("WORKING_FOLDER"));

            catalog.Add(new VariableInfo("A", 1));
            // ClearAll also empties the seeded TcpInfo list, not only lists the test filled.
            catalog.ClearAll();
            Assert.Null(catalog.GetObject("WAFER_INFORMATION"));
            Assert.Empty(catalog.GetAll<VariableInfo>());
            Assert.Empty(catalog.GetAll<TcpInfo>());
        }
    }
}
