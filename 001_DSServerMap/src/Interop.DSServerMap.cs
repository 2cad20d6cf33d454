/*
 * Gives 25 connection parameter identifiers integer values that run without gaps from 0 to 24; the
 * file only defines them and does not read or set them.
 */
namespace DSServerMap {
    
    
    /// <summary>
    /// The underlying type is the default int. Every member has an explicit value, so reordering
    /// members keeps each number. Changing a value would change what code that passes the raw
    /// integer refers to.
    /// </summary>
    public enum __MIDL___MIDL_itf_DSSvrMap_0000_0001 {
        
        DSCONNECTIONPARAMID_WWWAUTHMETHOD = 0,
        
        DSCONNECTIONPARAMID_WWWAUTH = 1,
        
        DSCONNECTIONPARAMID_PROXYAUTHMETHOD = 2,
        
        DSCONNECTIONPARAMID_PROXYAUTH = 3,
        
        DSCONNECTIONPARAMID_USEPROXY = 4,
        
        DSCONNECTIONPARAMID_USEXML = 5,
        
        DSCONNECTIONPARAMID_SECUREHTTP = 6,
        
        DSCONNECTIONPARAMID_AUTOLOGON = 7,
        
        DSCONNECTIONPARAMID_DISCONNECTED = 8,
        
        DSCONNECTIONPARAMID_LOGGEDOUT = 9,
        
        DSCONNECTIONPARAMID_READONLY = 10,
        
        DSCONNECTIONPARAMID_FORCELOGOUT = 11,
        
        /// <summary>
        /// The MAP_ members take values 12 through 17, and the NSX_ members that follow take 18
        /// through 22.
        /// </summary>
        DSCONNECTIONPARAMID_MAP_INDEX = 12,
        
        DSCONNECTIONPARAMID_MAP_PEER = 13,
        
        DSCONNECTIONPARAMID_MAP_GUEST = 14,
        
        DSCONNECTIONPARAMID_MAP_LOCKED = 15,
        
        DSCONNECTIONPARAMID_MAP_ORPHANED = 16,
        
        DSCONNECTIONPARAMID_MAP_LOGONCOUNT = 17,
        
        DSCONNECTIONPARAMID_NSX_MAXMAPS = 18,
        
        DSCONNECTIONPARAMID_NSX_LOGONMODE = 19,
        
        DSCONNECTIONPARAMID_NSX_QUERIEDITEM = 20,
        
        DSCONNECTIONPARAMID_NSX_HASDSXINFO = 21,
        
        DSCONNECTIONPARAMID_NSX_RESERVED = 22,
        
        /// <summary>
        /// These two members continue the sequence at 23 and 24, so 24 is the highest value.
        /// </summary>
        DSCONNECTIONPARAMID_SESSIONLIFETIME = 23,
        
        DSCONNECTIONPARAMID_LASTLOGONTIME = 24,
    }
}
