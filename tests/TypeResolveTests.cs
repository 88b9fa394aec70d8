/*
 * Checks that TypeResolver turns types into short names and back, that TypeUtils finds types by
 * full name and builds array types, and that the serializer's Formatter round-trips a null root.
 */
using System;
using System.Collections.Generic;
using TypeResolve;
using Xunit;

namespace Tests.Resolve
{
    public class Outer
    {
        public class Inner { }
        public class Box<T> { }
    }

    public class Mapped { }

    public class TypeResolverTests
    {
        /// <summary>
        /// Names use C# keywords for primitives, short names for some common types, full names with
        /// + for nested types, and generic arguments in angle brackets. Arrays give their rank, not
        /// their length, in square brackets: int[,] becomes int[2].
        /// </summary>
        [Theory]
        [InlineData(typeof(int), "int")]
        [InlineData(typeof(string), "string")]
        [InlineData(typeof(Guid), "Guid")]
        [InlineData(typeof(List<>), "List`1")]
        [InlineData(typeof(Dictionary<,>), "Dictionary`2")]
        [InlineData(typeof(DateTime), "System.DateTime")]
        [InlineData(typeof(Outer), "Tests.Resolve.Outer")]
        [InlineData(typeof(Outer.Inner), "Tests.Resolve.Outer+Inner")]
        [InlineData(typeof(Dictionary<string, List<Guid>>), "Dictionary<string,List<Guid>>")]
        [InlineData(typeof(Outer.Box<int>), "Tests.Resolve.Outer+Box`1<int>")]
        [InlineData(typeof(Outer[]), "Tests.Resolve.Outer[1]")]
        [InlineData(typeof(int[,]), "int[2]")]
        public void Names_and_types_give_each_other_back(Type type, string name)
        {
            Assert.Equal(name, TypeResolver.TypeToString(type));
            Assert.Equal(type, TypeResolver.Resolve(name));
        }

        [Fact]
        public void An_array_instance_adds_its_sizes()
        {
            // Given an instance, the name also carries each dimension's length after =, so a 2 by
            // 3 array gives int[2]=2,3, and Resolve hands those lengths back.
            var name = TypeResolver.TypeToString(typeof(int[,]), new int[2, 3]);
            Assert.Equal("int[2]=2,3", name);

            int[] dimensions;
            Assert.Equal(typeof(int[,]), TypeResolver.Resolve(name, out dimensions));
            Assert.Equal(new[] { 2, 3 }, dimensions);
        }

        [Fact]
        public void Own_mappings_hold_both_ways_and_unknown_names_are_refused()
        {
            TypeResolver.AddTypeMapping(typeof(Mapped), "mapped");
            Assert.Equal("mapped", TypeResolver.TypeToString(typeof(Mapped)));
            Assert.Equal(typeof(Mapped), TypeResolver.Resolve("mapped"));

            // A name that cannot be found throws instead of resolving to nothing.
            Assert.Throws<InvalidOperationException>(() => TypeResolver.Resolve("Tests.Resolve.Nowhere"));
        }

        [Fact]
        public void TypeUtils_finds_loaded_and_nearby_types_and_makes_arrays()
        {
            Assert.Equal(typeof(Outer), TypeUtils.SearchType("Tests.Resolve.Outer"));
            // Newtonsoft.Json lies beside the executing assembly; no test code uses it.
            Assert.Equal("Newtonsoft.Json", TypeUtils.SearchType("Newtonsoft.Json.JsonConvert").Assembly.GetName().Name);
            Assert.Equal(typeof(Outer[,]), TypeUtils.MakeArrayType(typeof(Outer), 2));
            // The rank defaults to 1 when it is not given.
            Assert.Equal(typeof(Outer[]), TypeUtils.MakeArrayType(typeof(Outer)));
        }

        [Fact]
        public void Formatter_reads_a_null_root_back_as_null()
        {
            Assert.Null(BruteForceSerializer.Formatting.Formatter.DeFormat(BruteForceSerializer.Formatting.Formatter.Format(null, false)));
        }
    }
}
