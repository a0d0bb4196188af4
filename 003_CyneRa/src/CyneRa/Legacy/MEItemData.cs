using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Subclasses cast with `as`, so data of the wrong type leaves their field null instead of
    /// throwing.
    /// </summary>
    public class MEItemData
    {
        //Id of the data
        public int id;

        //Set the data - type depends on the list view
        public virtual void SetData(object data)
        {
        }
    }

    //Data for original designs
    public class DesignItemData : MEItemData
    {
        //Reference to DesignInfo
        public DesignInfo designInfo;

        //Set the data
        public override void SetData(object data)
        {
            designInfo = data as DesignInfo;
        }
    }

    //Data for challenges
    public class ChallengeItemData : MEItemData
    {
        //Reference to Challenge
        public Challenge challenge;

        //Set the data
        public override void SetData(object data)
        {
            challenge = data as Challenge;
        }
    }

    //Data for meshes
    public class MeshItemData : MEItemData
    {
        //Reference to DataModelMesh
        public DataModelMesh dataModelMesh;

        //Set the data
        public override void SetData(object data)
        {
            dataModelMesh = data as DataModelMesh;
        }
    }
}
