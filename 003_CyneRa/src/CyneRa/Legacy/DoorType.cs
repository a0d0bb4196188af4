namespace CyneRa.Legacy {
    //must be below 10 to fit into one digit for login between database.js and ScenePersistent, and code in dbsequences.js
    public enum DoorType
    {
        home=0,
        shop=1,
        academy=2,
        gallery=3,
        stadium=4,
        curriculum=5,
        daily=6,
        userChallenges=7,
        game=8,
        MECharacter=9
    } 
}
