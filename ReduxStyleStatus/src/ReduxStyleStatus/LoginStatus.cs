/*
 * Data for the login flow and server selection. It holds request and error flags, the fetched
 * server list and relay servers, saved accounts, the chosen server and account, and popup flags.
 * Username and password are preloaded from PlayerPrefs when the slice is built.
 */
using System.Collections.Generic;
using UnityEngine;
using sync_messages;


namespace ReduxStyleStatus{
    public class ServerStatus{
        public string node;
        public string name;
        public int nid;
        public string domain;
        public int port;
        public bool enable;
        public float delay;
        public bool isRecommend; //是否是推荐标签
        public bool isContest; // the contest node (walking matches are ridden there)
        public int nums;
        public int capacity;
        /// <summary>
        /// Full once the count reaches capacity: with a capacity of 50, a count of 50 is full and
        /// 49 is not. A capacity of 0 always counts as full.
        /// </summary>
        public bool IsServerFull(){
            return nums >= capacity;
        }
    }

    public class AccountInfo{
        public string username;
        public string md5Password;
        public int passwordBit; //显示时实际密码长度（保存的md5password显示的长度是32位
    }

    public class LoginStatus: GameStatusBase{
        // either login or register
        public bool requestPending = false;
        // 显示错误信息
        public bool hasError = false;
        public string errorMsg;
        // 登陆完成的标志
        public bool isLogin = false;
        // 用以客户端的页面跳转
        public string displayPage;
        // 用以比对配置更新
        public string whatPageToServer;
        // 服务器列表的数据已经获取
        public bool serverListDataOk = false;
        // 服务器列表的请求失败
        public bool fetchingServerListFail = false;
        // 服务器状态列表
        public List<ServerStatus> serverList = new List<ServerStatus>();
        // 转发服务器列表
        public Dictionary<string,ServerStatus> relayServerDict = new Dictionary<string,ServerStatus>();
        // 用户选择的服务器
        public ServerStatus selectedServer = null;
        // 存储账户列表
        public List<AccountInfo> accountList;
        // 用户选择的登陆账户
        public AccountInfo selectedAccount = null;
        /// <summary>
        /// Starts from the saved username, or an empty string if none is saved.
        /// </summary>
        public string username;
        /// <summary>
        /// The initializer reads the saved password and the constructor reads it again; both fall
        /// back to an empty string when none is saved.
        /// </summary>
        public string password = PlayerPrefs.GetString("password","");
        //之前保存密码（软件生命周期只用请求一次）
        public bool rememberPassword;
        // 账户列表弹框
        public bool popAccountPanel = false;
        // 语言弹框
        public bool popLngPanel = false;
        // 上次登陆的服务器名字
        public string lastLogServerName;
        // 上次登陆的服务器nid
        public int lastLogNid;
        // 上次登陆的服务器node
        public string lastLogServerNode;
        // 是否显示密码
        public bool shouldShowPassword;
        //暂停界面
        public bool popPauseMenu;

        //是否弹出公告
        public bool popAnnocement;
        public Announcement displayAnno;        

        /// <summary>
        /// Reassigns several fields to the values their declarations already give. accountList has
        /// no initializer and stays null until something assigns it.
        /// </summary>
        public LoginStatus(GameStatusBase p):base(p){
            selectedAccount = null;
            popAccountPanel = false;
            shouldShowPassword = false;
            popPauseMenu = false;
            popAnnocement = false;
            username = PlayerPrefs.GetString("username", "");
            password = PlayerPrefs.GetString("password", "");
        }
    }
}
