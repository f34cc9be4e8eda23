/*
 * Runs a peer-to-peer lobby of up to three players on TNet, where one device both hosts a
 * TNServerInstance and joins it as a client. Lobby metadata travels in the advertised server name
 * as slash-separated fields: CreateServerName builds it, GetLobbyData parses it, and SetLobbyState
 * rewrites it. Creating a lobby is a three-step state machine that is polled each frame, and
 * joining is a JoinLobby call followed by polling JoinLobbyWait. Once the channel is joined,
 * Update runs a check about once a second. The host publishes the players' unique ids and a random
 * heartbeat value, clients watch for stale heartbeats and state mismatches, and any fault goes
 * through SetError, which disconnects once a channel has been joined.
 */
using System;
using UnityEngine;
using TNet;

public class MultiPlayLobby : MonoBehaviour
{
    /// <summary>
    /// One advertised lobby, as decoded by GetLobbyData from the server list entry and its
    /// slash-separated name.
    /// </summary>
    public class LobbyData
    {
        public string				lobbyId;
        public string				lobbyName;
        public string				hostGamePlayerId;
        public string				hostNickname;
        public int					hostAvatarId;
        public int					hostMonsterId;
        public int					maxPlayer;
        public int					numPlayer;
        public int					limitTime;
        public int					state;
        public System.Net.IPEndPoint	internalAddress;
        public System.Net.IPEndPoint	externalAddress;
    }

    /// <summary>
    /// Per-player record held as TNet player data. The host's copy also carries the slot table and
    /// heartbeat value that clients read.
    /// </summary>
    public class LobbyPlayerData
    {
        public string				playerId;
        public string				nickname;
        public string				BGId;
        /// <summary>
        /// 1 on the host's record and 0 on others; JoinLobbyWait sets it from isHost before the
        /// channel is joined.
        /// </summary>
        public int					host;
        public int					handicap;
        public int					avatarId;
        public int					monsterId;
        public int					state;
        public int					limitTime;
        /// <summary>
        /// Random value that UpdatePlayerID rewrites on each check tick; UpdatePlayerCheck counts
        /// how long it stays unchanged.
        /// </summary>
        public int                  update_check;
        /// <summary>
        /// Slot table of TNet player ids, filled only on the host's record by UpdatePlayerID;
        /// clients search it to find their own slot index.
        /// </summary>
        public int[]                unique_id = new int[m_lobby_player_max];
    }

    //lobby host state
    public enum LobbyState
    {
        /// <summary>
        /// Numeric value written into the sixth field of the lobby name by SetLobbyState.
        /// </summary>
        Idle_e = 0,
        GameInit_e,
        GameReady_e,
        GamePlay_e,
        GameResult_e,
        EndGame_e,
    }

    //player state
    public enum PlayerState
    {
        /// <summary>
        /// Order matters: Update treats a host state above Idle_e and below GameResult_e as
        /// mid-game, so reordering members changes which states raise errors.
        /// </summary>
        Idle_e = 0,
        Ready_e,
        GameInit_e,
        GameInitEnd_e,
        GamePlay_e,
        GameResult_e,
        EndGame_e,
        AppPause_e,
        NULL_e = -1,    // プレイヤーがいない
    }

    //member
    const int           m_lobby_player_max = 3;
    /// <summary>
    /// Passed as the first port to TNServerInstance.Start; the second port is picked at random in
    /// CreateLobby.
    /// </summary>
    private const int   serverTcpPort       = 56356;
    TNLobbyClient       m_lobby_client        = null;
    bool                m_host                = false;
    /// <summary>
    /// Stage of the CreateLobby state machine (0 start server, 1 wait for listing, 2 wait for
    /// join). It goes back to 0 on success, InitCreateLobby, ExitLobby, or SetError after joining.
    /// </summary>
    int                 m_create_step         = 0;
    /// <summary>
    /// Seconds waited, shared by CreateLobby step 1 and JoinLobbyWait and compared against
    /// lobbyCounterTimeout. JoinLobby resets it, so the join wait gets a fresh 10 seconds.
    /// </summary>
    float               m_create_lobby_counter = 0.0f;
    string              m_create_lobby_name   = string.Empty;
    string              m_joined_lobby_name   = string.Empty;
    bool                m_joined_channel      = false;
    string              m_lastest_error       = string.Empty;
    /// <summary>
    /// Set when the host leaves (OnNetworkDisconnect or OnNetworkPlayerLeave) so callers can poll
    /// isHostExitLobby.
    /// </summary>
    bool                m_host_exit_lobby     = false;
    bool                m_error               = false;

    float	lobbyCounterTimeout	= 10.0f;

    //player save data
    public static LobbyPlayerData mydata = new LobbyPlayerData();

    //update data check
    int[]                       m_update_check = new int[m_lobby_player_max];
    /// <summary>
    /// Consecutive check ticks in which each slot's heartbeat value did not change, compared
    /// against m_update_check_retry.
    /// </summary>
    int[]                       m_update_check_count = new int[m_lobby_player_max];
    int                         m_update_check_retry = 10;
    /// <summary>
    /// Countdown to the next check in Update. Player join and leave callbacks zero it to force a
    /// check on the next frame.
    /// </summary>
    float                       m_update_uniqueid_counter = 0.0f;
    float	updatePlayerUniqueIdTime	= 1.0f;

    //temporary player list
    List<Player>                players = new List<Player>();

    //temporary lobby data
    LobbyData m_lobbydata = new LobbyData();

    //property

    public TNLobbyClient LobbyClient 
    {
        get
        {
            // Resolved lazily from a component on the same GameObject and cached after the first
            // lookup.
            if(m_lobby_client == null)
            {
                m_lobby_client = GetComponent<TNLobbyClient>();
            }
            return m_lobby_client;
        }
    }

    //return my id is host or not
    public bool isHost
    {
        get
        {
            return m_host;
        }
    }

    //host exit lobby 
    public bool isHostExitLobby
    {
        get 
        {
            return m_host_exit_lobby;
        }
    }

    //return error
    public bool isError
    {
        get 
        {
            return m_error;
        }
    }

    // lastest error
    public string LastestError
    {
        get 
        {
            return m_lastest_error;
        }
    }

    //return lobbyplayer max
    public int LobbyPlayerMax
    {
        get
        {
            return m_lobby_player_max;
        }
    }

    //return lobbycount    
    public int LobbyCount
    {
        get
        {
            // Reads TNet's static list of discovered servers, so the count reflects whatever the
            // lobby client has heard so far.
            List<ServerList.Entry> list = TNLobbyClient.knownServers.list;
            return list.size;
        }
    }

    //return lobby
    public List<ServerList.Entry> Lobby
    {
        get
        {
            List<ServerList.Entry> list = TNLobbyClient.knownServers.list;
            return list;
        }
    }
    
    //is Join finish
    public bool isJoinedChannel
    {
        get 
        {
            return m_joined_channel;
        }
    }

    /// <summary>
    /// Removes the GameObject holding a TNet server by name; does nothing if none is found.
    /// </summary>
    public static void DestroyTNServerInstance(string objName = @"_Server")
	{
		var obj = GameObject.Find(objName);
		if(null != obj)
		{
			Destroy(obj);
		}
	}

    void Start()
    {
        // Skips network setup outside play mode, such as when the component runs in the editor.
        if( Application.isPlaying != true )
        { return; }
        
        TNet.Tools.ResolveIPs(null);
        // Random.Range with ints excludes the upper bound, so the UDP port falls in 10000 to
        // 49999.
        TNManager.StartUDP(UnityEngine.Random.Range(10000, 50000));
    }

    void Update()
    {
        // Checks run only after OnNetworkJoinChannel has succeeded. They run at most once per
        // updatePlayerUniqueIdTime (1 second), or sooner when a join or leave zeroes the counter.
        if( isJoinedChannel )
        {
            //check update player id
            if ( m_update_uniqueid_counter <= 0.0f )
            {
                //update player id
                UpdatePlayerID();

                if ( isHost )
                {
                    LobbyPlayerData hostdata = GetHostPlayerData();
                    if ( hostdata != null )
                    {
                        // Starts at 1 because slot 0 is the host itself.
                        for (int i = 1; i < GetPlayerCount(); i++)
                        {
                            LobbyPlayerData data = GetPlayerData(i);
                            // For example, a host in GameInit_e (2) with a player still in Idle_e
                            // (0) means that player missed the game start, which counts as an
                            // error.
                            if (data != null && hostdata.state > (int)PlayerState.Idle_e &&
                                hostdata.state < (int)PlayerState.GameResult_e && data.state == (int)PlayerState.Idle_e)
                            {
                                SetError("エラーが発生しました。", "|||||||||||||||||||| Update : Player State failed");
                            }
                        }
                    }

                    if(TNServerInstance.isError)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| Update : TNServerInstance.isError");
                    }
                }
                else 
                {
                    // Client-side checks, tried in order: the host record is missing, lacks the
                    // host flag, is paused, or has this player's own id.
                    LobbyPlayerData hostdata = GetHostPlayerData();
                    if(hostdata == null)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| Update : host data == null");
                    }
                    else if(hostdata.host == 0)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| Update : data.host == 0");
                    }
                    else if(hostdata.state == (int)PlayerState.AppPause_e)
                    {
                        //host pause
                        SetError("エラーが発生しました。", "|||||||||||||||||||| Update : host data.state == (int)PlayerState.AppPause_e");
                    }
                    else if(mydata.playerId == hostdata.playerId)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| Update : mydata.playerId == host data.playerId");
                    }
                    else
                    {
                        // Same mid-game idle check as the host's, applied only to this player's
                        // own slot.
                        LobbyPlayerData data = GetPlayerData(GetMyPlayerID());
                        if (data != null && hostdata.state > (int)PlayerState.Idle_e && 
                            hostdata.state < (int)PlayerState.GameResult_e && data.state == (int)PlayerState.Idle_e)
                        {
                            SetError("エラーが発生しました。", "|||||||||||||||||||| Update : Player State failed");
                        }
                    }
                }

                // Runs after UpdatePlayerID so this tick's own heartbeat is already published when
                // the others are compared.
                UpdatePlayerCheck();

                // Reset before the decrement below, so the next check comes about
                // updatePlayerUniqueIdTime seconds later.
                m_update_uniqueid_counter = updatePlayerUniqueIdTime;
            }
            m_update_uniqueid_counter -= Time.deltaTime;
        }
    }

    //create lobby
    public void InitCreateLobby()
    {
        // Call before polling CreateLobby so that it begins at the server-start step.
        m_create_step         = 0;
    }

    //if host success, return true
	public bool CreateLobby( string lobby_name )
    {
        // Polled each frame; returns true only on the frame the join completes. Failures return
        // false and set isError, so callers must check isError to tell a failure from waiting.
        switch(m_create_step)
        {
        case 0: //case 0
            ClearError();

            m_joined_channel = false;
            m_host_exit_lobby = false;

            //server start
            int tcpPort = UnityEngine.Random.Range(10000, 40000);
            string id = mydata.playerId;
            string nickname = mydata.nickname;
            // Placeholders keep the slash-separated name fields from being empty.
            if(id == string.Empty) { id = "playerid"; }
            if(nickname == string.Empty) { nickname = "nickname"; }
            // For example, lobby "Room" with id "p1", nickname "nick", avatar 3 and monster 7
            // gives "Room/p1/nick/3/7/0/0/".
            string name = CreateServerName(true, lobby_name, id, nickname, mydata.avatarId, mydata.monsterId, (int)LobbyState.Idle_e, 0);
            m_create_lobby_name = name;
            TNServerInstance.serverName = name;
            var t = LobbyClient is TNUdpLobbyClient ? TNServerInstance.Type.Udp : TNServerInstance.Type.Tcp;
            // The server is advertised through the same kind of lobby client (UDP or TCP) that
            // this component uses for discovery, on its remote port.
            bool ret = TNServerInstance.Start(serverTcpPort, tcpPort, LobbyClient.remotePort, "server.dat", t, false);
            if(!ret) { SetError("Error", "Server Start"); }
            m_create_lobby_counter = 0.0f;

            m_host = true;
            m_create_step++;
            break;
        // Waits until the server's own name shows up in the discovered list, which means discovery
        // has seen it, and then joins it as a client.
        case 1: //check server is started
            m_create_lobby_counter += Time.deltaTime;

            if( m_create_lobby_counter > this.lobbyCounterTimeout )
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| CreateLobby : m_create_lobby_counter > lobbyCounterTimeout");
                return false;
            }

            if(TNServerInstance.isError)
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| CreateLobby : TNServerInstance.isError");
                return false;
            }

            for (int i = 0; i < LobbyCount; i++)
            {
                LobbyData data = GetLobbyData(i);
                if(data != null && data.lobbyName == m_create_lobby_name)
                {
                    m_create_step++;
                    // JoinLobby resets the counter, so step 2 gets its own timeout.
                    JoinLobby(data.lobbyName, true);
                    break;
                }
            }
            break;
        case 2: //join lobby wait..
            if ( JoinLobbyWait() )
            {
                m_create_step = 0;
                return true;
            }
            break;
        }

        return false;
    }

    public bool JoinLobby(string lobbyName, bool host = false)
    {
        // Clears state left over from any earlier session before a new connection is started.
        NetWiFiObjectUtil.Clear();

        ClearError();

        m_host_exit_lobby = false;

        m_joined_channel = false;
        m_update_uniqueid_counter = 0.0f;
        m_create_lobby_counter = 0.0f;

        // Heartbeat tracking starts fresh so values from an earlier lobby cannot trigger
        // stale-heartbeat errors.
        for (int i = 0; i < LobbyPlayerMax; i++)
        {
            m_update_check[i] = 0;
            m_update_check_count[i] = 0;
        }


        //Join lobby
        ServerList.Entry lobby = null;
        bool check = false;
        // Matches on the full advertised name; if no entry has that name, the join fails with an
        // error.
        for (int i = 0; i < LobbyCount; i++)
        {
            lobby = Lobby[i];
            if ( lobby.name == lobbyName )
            {
                check = true;
                break;
            }
        }

        if(!check)
        {
            SetError("エラーが発生しました。", "|||||||||||||||||||| JoinLobby : !check");
            return false;
        }

        //lobbyid抽出
        string option = lobby.name;
        string[] data = option.Split('/');
        // The first field of the name is the lobby id, which GetJoinedLobbyData later matches
        // against.
        m_joined_lobby_name = data[0];

        m_host = host;
        // Only starts the connection; completion is detected by polling JoinLobbyWait.
        TNManager.Connect(lobby.internalAddress, lobby.internalAddress);

        Debug.Log("Join Lobby Start.....: " + lobby.name);
        return true;
    }


    //join lobby wait..
    public bool JoinLobbyWait()
    {
        // Until TNet reports a channel join in progress, this accumulates timeout time. Once
        // connected, it sets this player's host flag and Idle state and requests the channel.
        // After the join starts, clients push their player data and it returns true.
        if ( !TNManager.isJoiningChannel )
        {
            m_create_lobby_counter += Time.deltaTime;

            if( m_create_lobby_counter > this.lobbyCounterTimeout )
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| CreateLobby : m_create_lobby_counter > lobbyCounterTimeout");
                return false;
            }

            if( TNManager.isConnected )
            {
                //init player data
                mydata.host   = 0;
                if (isHost) { mydata.host = 1; }
                mydata.state = (int)PlayerState.Idle_e;
                UpdateMyPlayerData(mydata);
                // Can be issued on several frames while connected, until isJoiningChannel becomes
                // true.
                TNManager.JoinChannel(1, Application.loadedLevelName, false, m_lobby_player_max, "password");
            }
        }
        else
        {
            if( !isHost )
            {
                TNManager.client.SyncPlayerData();
            }

            Debug.Log("Join Lobby Success!! : " + m_joined_lobby_name);

            return true;
        }

        return false;
    }

    //return lobby data
    public LobbyData GetLobbyData( int lobbyID )
    {
        // Indices at or past LobbyCount raise an error and return null; a name without a slash
        // also raises an error.
        if ( lobbyID >= LobbyCount )
        {
            SetError("エラーが発生しました。", "|||||||||||||||||||| GetLobbyData : lobbyID > LobbyCount");
            return null;
        }
        ServerList.Entry lobby = Lobby[lobbyID];

        if ( lobby.name.IndexOf("/") < 0 )
        {
            SetError("エラーが発生しました。", "|||||||||||||||||||| GetLobbyData : entry.name.IndexOf( / ) < 0");
            return null;
        }

        //set data
        string option = lobby.name;
        // "Room/p1/nick/3/7/0/0/" splits into 8 parts, with a trailing empty one. Parts 3 to 6
        // must parse as ints (avatar, monster, state, limit), or this returns null without setting
        // an error.
        string[] data  = option.Split(new char[]{'/'});
        int avatarId, monsterId, limitTime, state;
        if ( data.Length < 7 || !int.TryParse(data[3], out avatarId) || !int.TryParse(data[4], out monsterId) ||
             !int.TryParse(data[6], out limitTime) || !int.TryParse(data[5], out state) )
        {
            Debug.Log("|||||||||||||||||||| GetLobbyData : unexpected name format");
            return null;
        }
        // Fills and returns one shared instance, so each call overwrites what earlier callers
        // received.
        m_lobbydata.lobbyId          = data[0];
        m_lobbydata.lobbyName        = lobby.name;
        m_lobbydata.hostGamePlayerId = data[1];
        m_lobbydata.hostNickname     = data[2];
        m_lobbydata.hostAvatarId     = avatarId;
        m_lobbydata.hostMonsterId    = monsterId;
        // Taken from the fixed constant, not from anything in the name.
        m_lobbydata.maxPlayer        = LobbyPlayerMax;
        m_lobbydata.numPlayer        = lobby.playerCount;
        m_lobbydata.limitTime        = limitTime;
        m_lobbydata.state            = state;
        m_lobbydata.internalAddress  = lobby.internalAddress;
        m_lobbydata.externalAddress  = lobby.externalAddress;
        return m_lobbydata;
    }

    /// <summary>
    /// Finds the joined lobby by comparing each entry's first name field with the id saved in
    /// JoinLobby.
    /// </summary>
    public LobbyData GetJoinedLobbyData()
    {
        for (int i = 0; i < LobbyCount; i++)
        {
            LobbyData data = GetLobbyData( i );
            if ( data != null && data.lobbyId == m_joined_lobby_name )
            {
                return data;
            }
        }

        return null;
    }

    //return playercount
    public int GetPlayerCount()
    {
        // The host counts the server's players, while a client counts the others plus itself.
        // Anything over three raises an error and returns 0.
        if( TNManager.isConnected )
        {
            int count = 0;
            if ( isHost )
            {
                count = TNServerInstance.playerCount;
            }
            else
            {
                count = TNManager.players.size + 1;
            }

            if ( count > LobbyPlayerMax )
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| GetPlayerCount : playerCount > LobbyPlayerMax");
                return 0;
            }

            return count;
        }

        return 0;
    }

    public int GetMyUniqueID()
    {
        if( TNManager.isConnected )
        {
            return TNManager.playerID;
        }
        return 0;
    }

    public int GetUniqueID( int i )
    {
        if( TNManager.isConnected )
        {
            if ( isHost )
            {
                // The host reads server-side ids directly, while clients read the slot table the
                // host publishes.
                if (TNServerInstance.game.mPlayers.size == 0)
                {
                    SetError("エラーが発生しました。", "|||||||||||||||||||| GetUniqueID : TNServerInstance.game.mPlayers.size == 0");
                    return 0;
                }
                return TNServerInstance.game.mPlayers[i].id;
            }
            else
            {
                LobbyPlayerData hostdata = GetHostPlayerData();
                if ( hostdata == null )
                {
                    return 0;
                }
                return hostdata.unique_id[i];
            }
        }

        return 0;
    }

    public int GetMyPlayerID()
    {
        if( TNManager.isConnected)
        {
            // Returns the slot whose id in the host's table equals this player's TNet id. If no
            // slot matches, it returns 0, the same index as the host.
            for (int i = 0; i < GetPlayerCount(); i++)
            {
                LobbyPlayerData hostdata = GetHostPlayerData();
                if( hostdata == null)
                {
                    return 0;
                }
                if ( hostdata.unique_id[i] == GetMyUniqueID())
                {
                    return i;
                }
            }
        }

        return 0;
    }

    public void UpdateMyPlayerData( LobbyPlayerData data )
    {
        // Sets the given record as this player's TNet player data; other methods edit a record and
        // pass it back through here.
        TNManager.playerData = data;
    }

    public void UpdatePlayerID()
    {
        if( TNManager.isConnected )
        {
            LobbyPlayerData data;
            if ( isHost )
            {
                // The host fills its own record's slot table in server order and zeroes each
                // player's timeoutTime.
                data = GetHostPlayerData();
                if(data == null) { return; }
                for (int i = 0; i < GetPlayerCount(); i ++ )
                {
                    data.unique_id[i] = TNServerInstance.game.mPlayers[i].id;
                    TNServerInstance.game.mPlayers[i].timeoutTime = 0;
                }
            }
            else
            {
                data = GetPlayerData( GetMyPlayerID() );
                if(data == null) { return; }
            }
            // Fresh random heartbeat, so others can tell this player is still updating.
            data.update_check = UnityEngine.Random.Range(10000, 50000);
            UpdateMyPlayerData(data);
        }
    }

    /// <summary>
    /// Only clients count repeats. A slot whose value stays the same for more than
    /// m_update_check_retry (10) checks in a row, about 11 seconds, raises an error.
    /// </summary>
    void UpdatePlayerCheck()
    {
        for (int i = 0; i < GetPlayerCount(); i++)
        {
            LobbyPlayerData data = GetPlayerData(i);
            if(data != null)
            {
                if(!isHost)
                {
                    if (m_update_check[i] == data.update_check)
                    {
                        m_update_check_count[i]++;
                        if (m_update_check_count[i] > m_update_check_retry)
                        {
                            SetError("エラーが発生しました。", "|||||||||||||||||||| Update : m_update_check_count");
                        }
                    }
                    else
                    {
                        m_update_check_count[i] = 0;
                    }
                }
                // Records the latest value on both sides, so a client that later counts has a
                // baseline.
                m_update_check[i] = data.update_check;
            }
        }
    }

    public void UpdateMyPlayerHandicap( int handicap )
    {
        if( TNManager.isConnected )
        {
            LobbyPlayerData data = GetPlayerData( GetMyPlayerID() );
            if(data == null) { return; }

            data.handicap = handicap;
            UpdateMyPlayerData(data);
        }
    }

    public void UpdateMyPlayerState( PlayerState state )
    {
        if( TNManager.isConnected )
        {
            LobbyPlayerData data = GetPlayerData( GetMyPlayerID() );
            if(data == null) { return; }

            data.state = (int)state;
            UpdateMyPlayerData(data);
        }
    }

    /// <summary>
    /// Slot 0 is treated as the host: the server's first player for the host itself, or the first
    /// remote player for a client.
    /// </summary>
    public LobbyPlayerData GetHostPlayerData()
    {
        if ( TNManager.isConnected )
        {
            if(isHost) 
            { 
                if (TNServerInstance.game.mPlayers.size == 0)
                {
                    SetError("エラーが発生しました。", "|||||||||||||||||||| GetHostPlayerData : TNServerInstance.game.mPlayers.size == 0");
                    return null;
                }
                return (LobbyPlayerData)TNServerInstance.game.mPlayers[0].data;
            }
            if (TNManager.players.size == 0)
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| GetHostPlayerData : TNManager.players.size == 0");
                return null;
            }
            return (LobbyPlayerData)TNManager.players[0].data;
        }
        return null;
    }

    public LobbyPlayerData GetPlayerData( int i )
    {
        //player list create
        players.Clear();
        // Rebuilds the slot-ordered player list on every call.
        if ( TNManager.isConnected )
        {
            for (int index = 0; index < GetPlayerCount(); index++)
            {
                if ( isHost )
                {
                    if (TNServerInstance.game.mPlayers.size == 0)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| GetPlayerData : TNServerInstance.game.mPlayers.size == 0");
                        return null;
                    }
                    players.Add(TNServerInstance.game.mPlayers[index]);
                }
                else
                {
                    if (TNManager.players.size == 0)
                    {
                        SetError("エラーが発生しました。", "|||||||||||||||||||| GetPlayerData : TNManager.players.size == 0");
                        return null;
                    }

                    // Clients insert themselves at their own slot and shift the others. For
                    // example, with myIndex 1: slot 0 takes players[0], slot 1 is this player,
                    // slot 2 takes players[1].
                    int myIndex = GetMyPlayerID();
                    if(index == myIndex) { players.Add(TNManager.player); }
                    else { players.Add(TNManager.players[index < myIndex ? index : index - 1]); }
                }
            }

            if (i >= players.size)
            {
                SetError("エラーが発生しました。", "|||||||||||||||||||| GetPlayerData : i >= players.size");
                return null;
            }
            return (LobbyPlayerData)players[i].data;
        }
        else
        {
            // While disconnected, publishes mydata locally and returns it only if a monster has
            // been set (monsterId > 0).
            UpdateMyPlayerData( mydata );
            var data = (LobbyPlayerData)TNManager.player.data;
            if(data != null && data.monsterId > 0)
            {
                players.Add(TNManager.player);
                return data;
            }
        }

        return null;
    }

    public void ExitLobby()
    {
        // The host removes its own lobby from the discovered list; if that lobby cannot be found,
        // this returns before anything is stopped.
        if ( isHost )
        {
            LobbyData lobby = GetJoinedLobbyData();
            if(lobby == null) { return; }
            TNLobbyClient.knownServers.Remove(lobby.internalAddress, lobby.externalAddress);
            TNLobbyClient.knownServers.Cleanup(0L);
        }

        // Stops the server, UDP and connection, then clears error and session fields so a new
        // create or join starts fresh.
        TNServerInstance.Stop();
        TNManager.StopUDP();
        if ( TNManager.isConnected )
        {
            TNManager.Disconnect();
        }

        ClearError();

        m_create_step           = 0;
        m_create_lobby_name    = string.Empty;
        m_joined_lobby_name    = string.Empty;
        m_joined_channel       = false;
        m_host_exit_lobby      = false;
    }

    //host lobby limit time
    public void SetLobbylimitTime( int limitTime )
    {
        // Host-only; changes its own record, which clients read through GetHostPlayerData.
        if( !isHost ){ return; }
        if( TNManager.isConnected )
        {
            LobbyPlayerData data = GetPlayerData( GetMyPlayerID() );
            if ( data != null )
            {
                data.limitTime = limitTime;
                UpdateMyPlayerData(data);
            }
        }
    }

    /// <summary>
    /// Host-only; same route as SetLobbylimitTime, with the background id added.
    /// </summary>
    public void SetHostShareData( int limitTime, string BGId )
    {
        if( !isHost ){ return; }
        if( TNManager.isConnected )
        {
            LobbyPlayerData data = GetPlayerData( GetMyPlayerID() );
            if ( data != null )
            {
                data.limitTime = limitTime;
                data.BGId = BGId;
                UpdateMyPlayerData(data);
            }
        }
    }

    public void SetLobbyState( LobbyState state )
    {
        if ( !isHost ) { return; }

        LobbyData data = GetJoinedLobbyData();
        if(data == null) { return; }

        // Keeps the first five name fields and replaces only the state and limit time, then pushes
        // the new name to the lobby server if a link exists.
        string name = CreateServerName(false, data.lobbyName, string.Empty, string.Empty, 0, 0, (int)state, data.limitTime);
        TNServerInstance.serverName = name;
        if(TNServerInstance.game.lobbyLink != null)
        {
            TNServerInstance.game.lobbyLink.SendUpdate(TNServerInstance.game);
        }
    }

    public void ClearError()
    {
        m_error = false;
        m_lastest_error = string.Empty;
    }

    private void SetError(string err, string log)
    {
        m_error = true;
        m_lastest_error = err;
        Debug.Log(log + " : " + err);
        // Before the channel is joined, an error only sets flags. After that, it also tears down
        // the session and resets create and join state.
        if(m_joined_channel)
        {
            //ゲームに参加してしまった後にエラーが発生した場合、エラーを書きつけて切断して終了する
            TNServerInstance.Stop();
            TNManager.StopUDP();
            if ( TNManager.isConnected )
            {
                TNManager.Disconnect();
            }

            m_create_step = 0;
            m_joined_channel = false;
        }
    }

    // ネットワークエラー通知
    void OnNetworkError( string err)
    {
        SetError(err, "|||||||||||||||||||| OnNetworkError");
    }

    //切断されたとき、ホストが切断した場合のみ実行される
    void OnNetworkDisconnect() 
    {
        // A null host record after disconnect means the host is gone, so callers are flagged
        // through isHostExitLobby.
        LobbyPlayerData data = GetHostPlayerData();
        if ( data == null )
        {
            //host exit lobby
            Debug.Log("host exit lobby");
            m_host_exit_lobby = true;
        }
    }

    //接続を確立
    void OnNetworkConnect(bool success, string message)
    {
        if(!success)
        {
            SetError(message, "|||||||||||||||||||| OnNetworkConnect : !success");
        }
    }

    //プレイヤー入室
    void OnPlayerJoined(Player p)
    {
        m_update_uniqueid_counter = 0.0f;
        Debug.Log("||||||||||||||| Joined Player : " + p.name);
    }

    //プレイヤーが退出した
    void OnNetworkPlayerLeave(Player p)
    {
        if(p == null)
        {
            SetError("エラーが発生しました。", "|||||||||||||||||||| OnConnect : !success");
            return;
        }
        m_update_uniqueid_counter = 0.0f;

        if (isJoinedChannel && isHost)
        {
            UpdatePlayerID();
        }
 
        // Flags a host exit when the departing player's id equals the client's host id minus one.
        if( TNManager.client.hostID-1 == p.id )
        {
            m_host_exit_lobby = true;
        }
    }
 
    //入室を試みた
    void OnNetworkJoinChannel(bool success, string message)
    {
        if(!success)
        {
            SetError(message, "|||||||||||||||||||| OnNetworkJoinChannel : !success");
            return;
        }
        // On the first successful join, a host that has already left Idle means the game started
        // before this player arrived, which counts as an error.
        if(!m_joined_channel)
        {
            LobbyPlayerData data = GetHostPlayerData();
            if (data != null && data.state >  (int)PlayerState.Idle_e)
            {
                //ロビーに入る前にホストがゲームを開始した場合はエラーと判断する
                SetError("エラーが発生しました。", "|||||||||||||||||||| OnNetworkJoinChannel : data.state > PlayerState.Idle_e (" + data.state + ")");
                return;
            }
        }
        m_joined_channel = true;
    }

    //接続を確立
    void OnConnect(bool success, string message)
    {
        if(!success)
        {
            SetError(message, "|||||||||||||||||||| OnConnect : !success");
        }
    }

    //入室を試みた
    void OnJoinChannel(bool success, string message)
    {
        if(!success)
        {
            SetError(message, "|||||||||||||||||||| OnJoinChannel : !success");
        }
    }

    /// <summary>
    /// New names take every field. Updates keep fields 0 to 4 of the existing name and replace
    /// state and limit time, returning empty if the name has no slash.
    /// </summary>
    string CreateServerName(bool isNew, string name, string playerid, string nickname, int avatarid, int monsterid, int state, int limittime)
    {
        if(isNew)
        {
            return name + "/" + 
                playerid + "/" + 
                nickname + "/" + 
                avatarid.ToString() + "/" + 
                monsterid.ToString() + "/" + 
                state.ToString() + "/" + 
                limittime.ToString() + "/";
        }
        else
        {
            if ( name.IndexOf("/") < 0 )
            {
                Debug.Log("|||||||||||||||||||| CreateServerName : name.IndexOf( / ) < 0");
                return string.Empty;
            }
            string[] data  = name.Split('/');
            return data[0] + "/" + 
                data[1] + "/" + 
                data[2] + "/" + 
                data[3] + "/" + 
                data[4]  + "/" + 
                state.ToString() + "/" + 
                limittime.ToString() + "/";
        }
    }


    void OnDestroy()
    {
        // Clears the static server list so that entries do not outlive this component.
        TNLobbyClient.knownServers.Clear();
    }

    void OnApplicationPause( bool isPause )
    {
        // On pause, the host delists its lobby and the player publishes AppPause_e, which clients
        // treat as an error. Resuming always raises an error.
        if ( isPause )
        {
            if ( isHost )
            {
                LobbyData lobby = GetJoinedLobbyData();
                if(lobby == null) { return; }
                TNLobbyClient.knownServers.Remove(lobby.internalAddress, lobby.externalAddress);
                TNLobbyClient.knownServers.Cleanup(0L);
            }

            mydata.state = (int)PlayerState.AppPause_e;
            UpdateMyPlayerData(mydata);
        }
        else
        {
            SetError("エラーが発生しました。", "|||||||||||||||||||| OnApplicationPause");
        }
    }
}
