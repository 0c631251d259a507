/*
 * Keeps the login state in static fields: a guest flag and an AuthInfo parsed from a JSON file
 * named cookie in persistent storage. SaveAuthCookie writes that file, GetAuthInfo reads and
 * caches it, ClearAuthCookie removes both, and LocalAuth checks the result.
 */
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

public class Authority {
    public static bool processable;
    private static bool isGuest;
    public static bool IsGuest { // 专家用户也是guest
        get{ return isGuest;}
        set{
            isGuest = value;
            // Setting the flag keeps processable as its inverse; assigning true makes processable
            // false.
            processable = !isGuest;
        }
    }

    public class AuthInfo{
        public int uid{get;set;}
        public string username{get;set;}
        public int time{get;set;}
        public string token{get;set;}
    }
    
    /// <summary>
    /// Writes only the file; an AuthInfo already cached by GetAuthInfo stays in place.
    /// </summary>
    public static void SaveAuthCookie(string content){
        File.WriteAllText(FileUtil.GetPersistantFilePath("cookie"), content);
    }

    public static void ClearAuthCookie(){
        string path = FileUtil.GetPersistantFilePath("cookie");
        if (File.Exists(path)){
            File.Delete(path);
        }
        authInfo = null;
    }
    private static AuthInfo authInfo;
    /// <summary>
    /// Returns null when no file exists or parsing throws, and the exception message is logged;
    /// after a failure the next call reads the file again.
    /// </summary>
    public static AuthInfo GetAuthInfo(){
        if (authInfo != null){
            return authInfo;
        }

        string path = FileUtil.GetPersistantFilePath("cookie");
        
        if (File.Exists(path)){
            string cookie = File.ReadAllText(path);
            try{
                authInfo = JsonConvert.DeserializeObject<AuthInfo>(cookie);
                return authInfo;
            }catch(System.Exception e){
                Debug.Log(e.Message);
            }
        }
        
        return null;
    }
    public static bool LocalAuth(){
        AuthInfo authInfo = GetAuthInfo();
        
        // A stored login counts only with a nonzero uid and a token holding something other than
        // whitespace.
        if (authInfo != null 
        && authInfo.uid != 0
        && authInfo.token != null
        && authInfo.token.Trim() != string.Empty
        ){
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Returns the flag so callers can stop early after the alert.
    /// </summary>
    public static bool CheckToTipGuest(){
        if (IsGuest){
            Alert.Create(Languages.GUEST_AUTH_FUNC_INVALID);
        }
        return IsGuest;
    }
}
