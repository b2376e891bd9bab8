// Stands in for the game's cloud code: FetchFriendsList answers the Friends of the player whose GPGid is
// MyGPGid, as a string, and fails with OBJECT_NOT_FOUND (101) where no player has that GPGid.
Parse.Cloud.define('FetchFriendsList', async request => {
  const player = await new Parse.Query('PlayerData')
    .equalTo('GPGid', request.params.MyGPGid)
    .first({ useMasterKey: true });
  if (!player) {
    throw new Parse.Error(Parse.Error.OBJECT_NOT_FOUND, 'No player has GPGid ' + request.params.MyGPGid);
  }
  return JSON.stringify(player.get('Friends') || []);
});
