/*
 * Protobuf contracts for a hero: a list of part setups, an animation name and frame, and skin and
 * hair colours. Each part setup names a mesh, a mount point override and an optional list of
 * colour replacements. Clone on the hero walks the parts and calls DataHeroPartSetup.Clone for
 * each, so the two methods together build a new object tree for parts and replacements.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace DataModel
{
    [ProtoContract]
    public class DataModelHero
    {
        [ProtoMember(1)]
        public List<DataHeroPartSetup> parts;

        [ProtoMember(2)]
        public string animationName;
        [ProtoMember(3)]
        public int animationFrame;
        [ProtoMember(4)]
        public SerializableColor skinColor;
        [ProtoMember(5)]
        public SerializableColor hairColor;

        public DataModelHero Clone()
        {
            DataModelHero heroData = new DataModelHero();
            heroData.parts = new List<DataHeroPartSetup>();
            // parts must be non-null here, or the foreach throws; an empty list gives a clone with
            // a new empty list.
            foreach (DataHeroPartSetup setup in this.parts)
            {
                heroData.parts.Add(setup.Clone());
            }
            heroData.animationName = this.animationName;
            heroData.animationFrame = this.animationFrame;
            // The colours are assigned directly rather than passed through a clone step.
            heroData.skinColor = this.skinColor;
            heroData.hairColor = this.hairColor;
            return heroData;
        }
    }

    [ProtoContract]
    public class DataHeroPartSetup
    {
        [ProtoMember(1)]
        public string meshUID;
        [ProtoMember(2)]
        public List<DataColorReplacement> colorReplacements;
        [ProtoMember(3)]
        public MeshType mountPointOverride;
        [ProtoMember(4)]
        public int meshUserId;

        public DataHeroPartSetup Clone()
        {
            DataHeroPartSetup setup = new DataHeroPartSetup();
            setup.meshUID = this.meshUID;
            setup.meshUserId = this.meshUserId;
            setup.mountPointOverride = this.mountPointOverride;
            // A null list stays null in the copy instead of becoming empty.
            if (this.colorReplacements != null)
            {
                setup.colorReplacements = new List<DataColorReplacement>();
                foreach (DataColorReplacement repl in this.colorReplacements)
                {
                    // Each replacement gets a new object, so changing an entry in the copy leaves
                    // the entries in the original list untouched.
                    DataColorReplacement newRepl = new DataColorReplacement();
                    newRepl.colorToReplace = repl.colorToReplace;
                    newRepl.targetColor = repl.targetColor;
                    setup.colorReplacements.Add(newRepl);
                }
            }
            return setup;
        }
    }
    [ProtoContract]
    public class DataColorReplacement
    {
        [ProtoMember(1)]
        public SerializableColor colorToReplace;
        [ProtoMember(2)]
        public SerializableColor targetColor;
    }
}
