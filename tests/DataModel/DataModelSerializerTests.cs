/*
 * Checks that the precompiled DataModelSerializer writes the same bytes as protobuf-net's
 * RuntimeTypeModel.Create(), which builds its model from the attributes, and that it reads those
 * bytes back to an equal value. Contracts collects the ProtoContract types of the DataModel
 * namespace, and KnownTypes turns the ones the serializer defines into theory cases. Each case
 * fills a fresh value through Filler, saves it with both models and compares the bytes, then loads
 * it and compares Json.NET renderings. Filler asks the serializer itself which enum values it can
 * write. A separate test expects enum values outside the serializer's map to throw ProtoException
 * on saving and on loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataModel;
using Newtonsoft.Json;
using ProtoBuf;
using ProtoBuf.Meta;
using Xunit;

namespace Tests.DataModelSerialization
{
    // J20: the precompiled DataModelSerializer saves and loads every data model type as
    // protobuf-net's own model, built from 004's attributes, does.
    public class DataModelSerializerTests
    {
        /// <summary>
        /// Only types that carry the attribute themselves count (inherit is false), and sorting by
        /// name gives the theory cases a fixed order.
        /// </summary>
        static readonly Type[] Contracts = typeof(DataModelDesign).Assembly.GetTypes()
            .Where(t => t.Namespace == "DataModel" && t.IsDefined(typeof(ProtoContractAttribute), false))
            .OrderBy(t => t.Name).ToArray();

        public static IEnumerable<object[]> KnownTypes()
        {
            var serializer = new DataModelSerializer();
            // Types the serializer does not define are left out here and show up instead as a
            // failure in KnowsEveryDataModelContract.
            return Contracts.Where(serializer.IsDefined).Select(t => new object[] { t });
        }

        [Fact]
        public void KnowsEveryDataModelContract()
        {
            var serializer = new DataModelSerializer();
            Assert.DoesNotContain(Contracts, t => !serializer.IsDefined(t));
            // The count is pinned, so adding or removing a contract fails here until the number is
            // changed.
            Assert.Equal(75, Contracts.Length);
        }

        [Theory]
        [MemberData(nameof(KnownTypes))]
        public void FilledValueRoundTripsAndMatchesRuntimeModel(Type type)
        {
            object value = new Filler().Make(type, 0);
            byte[] bytes = Save(new DataModelSerializer(), value);
            // Byte equality means field numbers, wire types and field order all agree with the
            // attribute-built model.
            Assert.Equal(Save(RuntimeTypeModel.Create(), value), bytes);

            object copy;
            using (var stream = new MemoryStream(bytes))
                copy = new DataModelSerializer().Deserialize(stream, null, type);
            Assert.IsType(type, copy);
            // Comparing JSON renderings checks the whole object graph member by member without
            // relying on Equals overrides.
            Assert.Equal(JsonConvert.SerializeObject(value), JsonConvert.SerializeObject(copy));
        }

        [Fact]
        public void UnmappedEnumValueThrowsOnSaveAndLoad()
        {
            // The unmapped value sits inside a list, so the check covers enums nested in
            // collections as well as top-level fields.
            var shape = new DataModelShapeBase { modifiers = new List<ModifierType> { ModifierType.Cube, (ModifierType)99 } };
            var saving = Assert.Throws<ProtoException>(() => Save(new DataModelSerializer(), shape));
            Assert.Contains("No wire-value is mapped to the enum DataModel.ModifierType", saving.Message);

            var history = new DataModelUndoHistory { actionType = UndoRedoType.editTransform };
            Assert.Throws<ProtoException>(() => Save(new DataModelSerializer(), history));

            // field 1, varint 99: a wire value the UndoRedoType map lacks
            using (var stream = new MemoryStream(new byte[] { 0x08, 99 }))
            {
                // The enum type is deserialized as the root type here, so field 1 is read straight
                // as an UndoRedoType.
                var loading = Assert.Throws<ProtoException>(() => new DataModelSerializer().Deserialize(stream, null, typeof(UndoRedoType)));
                Assert.Contains("No DataModel.UndoRedoType enum is mapped to the wire-value 99", loading.Message);
            }
        }

        /// <summary>
        /// Serves both models, since DataModelSerializer is used here as a TypeModel just as the
        /// runtime model is.
        /// </summary>
        static byte[] Save(TypeModel model, object value)
        {
            using (var stream = new MemoryStream())
            {
                model.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Gives every proto member a distinct non-default value: two elements per list, array or
        /// dictionary, enums a value the serializer maps. Contracts nested deeper than three
        /// levels are left as constructed.
        /// </summary>
        class Filler
        {
            /// <summary>
            /// One counter is shared by the whole Make call tree of a Filler, so sibling members
            /// get different values.
            /// </summary>
            int next;

            public object Make(Type type, int depth)
            {
                // The counter advances on every call, containers included. On a fresh Filler,
                // Make(typeof(float), 0) returns 1.25f.
                next++;
                if (type == typeof(string)) return "s" + next;
                if (type == typeof(bool)) return true;
                if (type == typeof(float)) return next + 0.25f;
                if (type == typeof(double)) return next + 0.5;
                if (type == typeof(DateTime)) return new DateTime(2020, 1, 1).AddMinutes(next);
                if (type.IsEnum) return MappedValue(type);
                // next % 100 + 1 keeps the value between 1 and 100, so it is never zero and fits
                // even byte and sbyte.
                if (type.IsPrimitive) return Convert.ChangeType(next % 100 + 1, type);
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(type.GetElementType(), 2);
                    for (int i = 0; i < 2; i++) array.SetValue(Make(type.GetElementType(), depth + 1), i);
                    return array;
                }
                // Dictionaries and lists are checked before contracts and are filled at any depth.
                var value = Activator.CreateInstance(type);
                if (value is IDictionary dictionary)
                {
                    Type[] kv = type.GetGenericArguments();
                    for (int i = 0; i < 2; i++) dictionary[Make(kv[0], depth + 1)] = Make(kv[1], depth + 1);
                }
                else if (value is IList list)
                {
                    for (int i = 0; i < 2; i++) list.Add(Make(type.GetGenericArguments()[0], depth + 1));
                }
                else if (depth <= 3)
                {
                    foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!member.IsDefined(typeof(ProtoMemberAttribute), false)) continue;
                        if (member is FieldInfo field) field.SetValue(value, Make(field.FieldType, depth + 1));
                        else if (member is PropertyInfo property) property.SetValue(value, Make(property.PropertyType, depth + 1));
                    }
                }
                return value;
            }

            // A non-zero value that the precompiled serializer writes, chosen in turn.
            object MappedValue(Type type)
            {
                // Distinct drops values repeated under alias names. Zero is skipped so the member
                // is not left at its default, and each candidate is test-saved.
                var mapped = Enum.GetValues(type).Cast<object>().Distinct()
                    .Where(v => Convert.ToInt32(v) != 0 && Saves(v)).ToArray();
                // The value rotates with the counter: with three usable values and next at 5,
                // index 2 is taken.
                return mapped[next % mapped.Length];
            }

            static bool Saves(object value)
            {
                // Only ProtoException counts as a refusal; any other exception propagates.
                try { Save(new DataModelSerializer(), value); return true; }
                catch (ProtoException) { return false; }
            }
        }
    }
}
