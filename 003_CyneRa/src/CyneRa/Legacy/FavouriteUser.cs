/*
 * Plain record pairing a user's numeric id with their username and picture URL.
 */
using CyneRa.Extensions;

namespace CyneRa.Legacy
{
    public class FavouriteUser
    {
        public int id;
        public string username;
        public string pictureUrl;
    }
}
