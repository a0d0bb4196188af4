/*
 * Protobuf contracts describing a planet. The root message holds radius, seed, terrain settings, a
 * name and a user id, and points at three nested messages for ocean, population and stars. Each
 * nested contract numbers its members from 1 on its own, because protobuf member numbers only need
 * to be unique within one message. ShaderColourOption and InPlacePopulation are array elements
 * inside the ocean and population messages.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class MEPlanet
    {
        [ProtoBuf.ProtoMember(1)]
        public int radius;                      //required

        [ProtoBuf.ProtoMember(2)]
        public int seed;

        [ProtoBuf.ProtoMember(3)]
        public string layerDataName;            //Data name for the planet layer's assets (required)
        /// <summary>
        /// ocean, population and stars start null on a new instance, so each group is absent until
        /// it is assigned.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        public MEPlanetOcean ocean;
        [ProtoBuf.ProtoMember(5)]
        public MEPlanetPopulation population;
        [ProtoBuf.ProtoMember(6)]
        public MEPlanetStars stars;

        [ProtoBuf.ProtoMember(7)]
        public int octaves;                     // required
        [ProtoBuf.ProtoMember(8)]
        public float persistance;               //required
        [ProtoBuf.ProtoMember(9)]
        public float lacunarity;                // required
        [ProtoBuf.ProtoMember(10)]
        public float scale;                     // required
        /// <summary>
        /// The zero initialiser matches the float default, so minHeight starts the same way as
        /// heightMulti and seaLevel.
        /// </summary>
        [ProtoBuf.ProtoMember(11)]
        public float minHeight = 0;             //optional ...
        [ProtoBuf.ProtoMember(12)]
        public float heightMulti;               //optional ...
        [ProtoBuf.ProtoMember(13)]
        public bool invert;                     //optional ...

        [ProtoBuf.ProtoMember(14)]
        public float seaLevel;                  //optional

        [ProtoBuf.ProtoMember(15)]
        public string name;

        [ProtoBuf.ProtoMember(16)]
        public int userId;
    }

    [ProtoBuf.ProtoContract()]
    public class MEPlanetOcean
    {
        [ProtoBuf.ProtoMember(1)]
        public string oceanDataName;            //Data name for the planet oceans's assets    

        [ProtoBuf.ProtoMember(2)]
        public ShaderColourOption[] oceanShaderColours;
    }

    [ProtoBuf.ProtoContract()]
    public class ShaderColourOption
    {
        /// <summary>
        /// One key paired with an integer index; an ocean holds an array of these.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string key;
        [ProtoBuf.ProtoMember(2)]
        public int index;
    }

    [ProtoBuf.ProtoContract()]
    public class MEPlanetPopulation
    {
        [ProtoBuf.ProtoMember(1)]
        public string populationDataName;
        [ProtoBuf.ProtoMember(2)]
        public InPlacePopulation[] placedPopulations;
    }

    [ProtoBuf.ProtoContract()]
    public class InPlacePopulation
    {
        /// <summary>
        /// Each placed item records an integer prefab index with a position vector and a rotation
        /// vector.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int prefabIndex;
        [ProtoBuf.ProtoMember(2)]
        public SerializableVector3 itemPosition;
        [ProtoBuf.ProtoMember(3)]
        public SerializableVector3 itemRotation;
    }

    [ProtoBuf.ProtoContract()]
    public class MEPlanetStars
    {
        [ProtoBuf.ProtoMember(1)]
        public int starCount;

        [ProtoBuf.ProtoMember(2)]
        public float starSquash;

        [ProtoBuf.ProtoMember(3)]
        public SerializableColor backgroundColour;

        [ProtoBuf.ProtoMember(4)]
        public int starGradientIndex;
    }
}
