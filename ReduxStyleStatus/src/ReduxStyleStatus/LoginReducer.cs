/*
 * Keeps the login screen's state in the LoginStatus object shared through GameStatusManager, and
 * every action changes some of its fields and then calls IncreaseVersion so watchers can tell it
 * changed. Page actions only swap the displayPage key, while the login actions move
 * requestPending, hasError and isLogin from LoginRequest on to LoginSuccessful or LoginFailed.
 * Server list JSON is parsed into serverList and a selected server, which LoginSuccessful then
 * writes to PlayerPrefs together with the remember-password choice. Saved accounts live in
 * accountList with the most recent first, and AccountManagerHelper writes them to accountStorePath
 * as one DES-encrypted, Base64 line per account.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
namespace ReduxStyleStatus
{
	public class LoginReducer : RootReducer
	{
		/// <summary>
		/// Taken once in the constructor from the shared manager; every action below writes to it.
		/// </summary>
		private LoginStatus status;

		public LoginReducer()
		{
			statusManager = GameStatusManager.Inst();
			status = statusManager.status.loginStatus;
			// Restores the last server used; "--" and 0 are what shows when nothing was saved yet,
			// and LoginSuccessful writes these same keys.
			status.lastLogServerName = PlayerPrefs.GetString("lastLogServerName", "--");
			status.lastLogServerNode = PlayerPrefs.GetString("lastLogServerNode", "--");
			status.lastLogNid = PlayerPrefs.GetInt("lastLogNid", 0);
		}

		public LoginStatus GetCurrentStatus()
		{
			return status;
		}

		public void ShowSelectPage()
		{
			// Each Show...Page action sets only displayPage and the version; error, pending and
			// input fields carry over to the new page.
			status.displayPage = "Select";
			status.IncreaseVersion();
		}

		public void ShowLoginPage()
		{
			status.displayPage = "Login";
			status.IncreaseVersion();
		}

		public void ShowSelectServerPage()
		{
			status.displayPage = "SelectServer";
			status.IncreaseVersion();
		}

		public void ShowStartGamePage()
		{
			status.displayPage = "StartGame";
			status.IncreaseVersion();
		}

		public void ShowRegisterByPhonePage()
		{
			status.displayPage = "RegisterByPhone";
			status.IncreaseVersion();
		}

		public void ShowRegisterByPhone_2Page()
		{
			status.displayPage = "RegisterByPhone_2";
			status.IncreaseVersion();
		}

		public void ShowRegisterByPhone_3Page()
		{
			status.displayPage = "RegisterByPhone_3";
			status.IncreaseVersion();
		}

		public void ShowRegisterByEmailPage()
		{
			status.displayPage = "RegisterByEmail";
			status.IncreaseVersion();
		}

		public void ShowRegisterByEmail_2Page()
		{
			status.displayPage = "RegisterByEmail_2";
			status.IncreaseVersion();
		}

		public void ShowRegisterByEmail_3Page()
		{
			status.displayPage = "RegisterByEmail_3";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByPhonePage()
		{
			status.displayPage = "FindPwdByPhone";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByPhone_2Page()
		{
			status.displayPage = "FindPwdByPhone_2";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByPhone_3Page()
		{
			status.displayPage = "FindPwdByPhone_3";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByEmailPage()
		{
			status.displayPage = "FindPwdByEmail";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByEmail_2Page()
		{
			status.displayPage = "FindPwdByEmail_2";
			status.IncreaseVersion();
		}

		public void ShowFindPwdByEmail_3Page()
		{
			status.displayPage = "FindPwdByEmail_3";
			status.IncreaseVersion();
		}

		public void RefreshPage()
		{
			// Bumps the version with no field change, so watchers redraw from the current state.
			status.IncreaseVersion();
		}

		public void ToggleShowPassword()
		{
			status.shouldShowPassword = !status.shouldShowPassword;
			status.IncreaseVersion();
		}

		/// <summary>
		/// Typed input replaces the selected saved account: selectedAccount is cleared, so on a
		/// remembered login RememberFunc hashes this typed password instead of reusing a stored
		/// hash.
		/// </summary>
		public void UpdateUserNameAndPassword(string name, string pass)
		{
			status.username = name;
			status.password = pass;
			if (status.selectedAccount != null)
			{
				status.password = pass;
			}

			status.selectedAccount = null;
			status.IncreaseVersion();
		}

		public void UpdateRememberPassword(bool s)
		{
			status.rememberPassword = s;
			status.IncreaseVersion();
		}

		public void LoginRequest()
		{
			// Starts a login attempt: clears the old error and stays pending until
			// LoginSuccessful, LoginFailed or IssueError ends it.
			status.hasError = false;
			status.requestPending = true;
			status.isLogin = false;
			status.IncreaseVersion();
		}

		/// <summary>
		/// With no saved account selected, stores the MD5 of the typed password and its length; the
		/// length lets SelectAccount show that many asterisks, e.g. "abc123" gives passwordBit 6
		/// and "******". With a saved account selected, status.password holds only those asterisks,
		/// so the stored hash and length are reused.
		/// </summary>
		private void RememberFunc()
		{
			if (status.selectedAccount == null)
			{
				AddOneAccount(status.username, NetworkController.manager.Md5Sum(status.password),
					status.password.Length);
			}
			else
			{
				AddOneAccount(status.selectedAccount.username, status.selectedAccount.md5Password,
					status.selectedAccount.passwordBit);
			}

			// AddOneAccount lowercases the name and SelectAccount matches without case, so the
			// entry just saved, now first in the list, becomes selected.
			SelectAccount(status.username);
		}

		/// <summary>
		/// Keeps the username in the saved list but blanks its hash and length, so selecting it
		/// later gives an empty password field. If the typed name is not in the list, nothing is
		/// blanked and the file is still rewritten.
		/// </summary>
		private void NotRememberFunc()
		{
			if (status.selectedAccount != null)
			{
				status.selectedAccount.passwordBit = 0;
				status.selectedAccount.md5Password = "";
				SelectAccount(status.username); // remeber the current username after login
				__SaveAccountToStoredFile();
			}
			else
			{
				for (var i = 0; i < status.accountList.Count; i++)
				{
					if (status.accountList[i].username == status.username)
					{
						status.accountList[i].passwordBit = 0;
						status.accountList[i].md5Password = "";
						break;
					}
				}

				SelectAccount(status.username); // remeber the current username after login
				__SaveAccountToStoredFile();
			}
		}

		/// <summary>
		/// Needs status.selectedServer to be set, since its name, node and nid are read here;
		/// UpdateServerListRequest is what selects one. Account bookkeeping runs first, then the
		/// server fields, then PlayerPrefs, and the Index scene is loaded last.
		/// </summary>
		public void LoginSuccessful()
		{
			status.requestPending = false;
			status.hasError = false;
			status.isLogin = true;
			if (status.rememberPassword)
				RememberFunc();
			else
				NotRememberFunc();

			status.lastLogServerName = status.selectedServer.name;
			status.lastLogServerNode = status.selectedServer.node;
			status.lastLogNid = status.selectedServer.nid;
			status.IncreaseVersion();

			PlayerPrefs.SetString("lastLogServerName", status.selectedServer.name);
			PlayerPrefs.SetString("lastLogServerNode", status.selectedServer.node);
			PlayerPrefs.SetInt("lastLogNid", status.selectedServer.nid);
			// The key is a negative flag: present means do not remember, and
			// LoadAccountFromStoredFile sets rememberPassword from its absence.
			if (!status.rememberPassword)
				PlayerPrefs.SetInt("NotToRemeberPassword", 1);
			else
				PlayerPrefs.DeleteKey("NotToRemeberPassword");

			GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_755"), 1);
			SceneManager.LoadScene("Index");
		}

		/// <summary>
		/// Ends a pending request with an error in errorMsg, without the warning alert that
		/// LoginFailed shows.
		/// </summary>
		public void IssueError(string msg)
		{
			status.hasError = true;
			status.requestPending = false;
			status.errorMsg = msg;
			status.IncreaseVersion();
		}

		public void LoginFailed(string msg)
		{
			status.hasError = true;
			status.requestPending = false;
			status.errorMsg = msg;
			GameController.manager.ShowWarningAlert(msg);
			status.IncreaseVersion();
		}

		public void Logout()
		{
			// Only clears isLogin; saved accounts, the selection and the server choice stay as
			// they are.
			status.isLogin = false;
			status.IncreaseVersion();
		}

		/// 以下是注册部分的行为
		public void ShowRegisterModePage()
		{
			status.displayPage = "RegisterMode";
			status.IncreaseVersion();
		}

		/// 以下是找回部分的行为
		public void ShowFindModePage()
		{
			status.displayPage = "FindMode";
			status.IncreaseVersion();
		}

		public void showMailFindPage()
		{
			status.displayPage = "MailFindPage";
			status.IncreaseVersion();
		}

		public void showMailFindSuccess()
		{
			status.displayPage = "MailFindFin";
			status.IncreaseVersion();
		}

		public void ShowMobileFind()
		{
			status.displayPage = "MobileFind1";
			status.IncreaseVersion();
		}

		public void ShowPhoneRegisterPage1()
		{
			status.displayPage = "MobileReg1";
			status.IncreaseVersion();
		}

		public void ShowPhoneRegisterPage2()
		{
			status.displayPage = "MobileReg2";
			status.IncreaseVersion();
		}

		public void PhoneRegisterSuccess()
		{
			status.displayPage = "MobileRegFin";
			status.IncreaseVersion();
		}

		public void ShowEmailRegisterPage()
		{
			status.displayPage = "MailReg";
			status.IncreaseVersion();
		}

		public void EmailRegisterSuccess()
		{
			status.displayPage = "MailRegFin";
			status.IncreaseVersion();
		}

		public void EmailRegisterFailed(string msg)
		{
			// Unlike IssueError, leaves requestPending unchanged.
			status.hasError = true;
			status.errorMsg = msg;
			status.IncreaseVersion();
		}

		public void EmailRegisterSend()
		{
			status.requestPending = true;
			status.hasError = false;
			status.IncreaseVersion();
		}

		public void PhoneResetPasswordSuccessful()
		{
			status.displayPage = "MobileFindFin";
			status.IncreaseVersion();
		}

		/// 以下是服务器选择部分的行为
		public void ShowServerList() // 显示服务器列表
		{
			status.displayPage = "Server";
			status.IncreaseVersion();
		}

		public void SendServerListRequest() // 发送服务器列表数据获取请求
		{
			// Puts the list into a loading state, empty with both flags false, until
			// UpdateServerListRequest or RequestServerListError sets one of them.
			status.fetchingServerListFail = false;
			status.serverListDataOk = false;
			status.serverList.Clear();
			status.IncreaseVersion();
		}


		/// <summary>
		/// Expects recommend and contest node names, a nodes object keyed by node name whose
		/// entries carry type, nid, name, port, domain, enable, nums and capacity, and a threshold
		/// array of integers. A missing key or wrong type throws inside the try, the list is
		/// emptied and serverListDataOk is not set to true, but the version is still bumped.
		/// </summary>
		public void UpdateServerListRequest(JsonData data) // 更新服务器列表数据
		{
			try //善后，兼容处理，防止更改了服务器列表协议以后，无法兼容
			{
				status.serverList.Clear(); // 清理服务列表列表
				string recommend = (string)data["recommend"]; // 服务器推荐，获取的是节点名
				string ping = (string)data["contest"]; // 测试的服务器节点名
				JsonData nodes = data["nodes"]; // 节点列表

				bool got = false; // 是否已经找到之前选中的服务器
				ServerStatus serverIsRecommend = null; // 推荐的服务器信息
				ServerStatus firstAviServer = null; // 第一个可用的服务器信息
				// 遍历服务器节点列表，将节点添加到列表中
				foreach(System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)nodes)
				{
					// 服务器名称
					string theSelectNode = (string)entry.Key;
					// 获取服务器信息
					JsonData serverInfo = entry.Value as JsonData;
					// 是否是服务器
					string theType = (string)serverInfo["type"];
					// Only entries of type access become selectable servers; other node types are
					// skipped.
					if (theType == "access")
					{
						ServerStatus aServerStatusInfo = new ServerStatus();
						aServerStatusInfo.node = theSelectNode;
						aServerStatusInfo.nid = (int)serverInfo["nid"];
						aServerStatusInfo.name = (string)serverInfo["name"];
						aServerStatusInfo.port = (int)serverInfo["port"];
						aServerStatusInfo.domain = (string)serverInfo["domain"];
						aServerStatusInfo.enable = (bool)serverInfo["enable"];
						aServerStatusInfo.nums = (int)serverInfo["nums"];
						aServerStatusInfo.capacity = (int)serverInfo["capacity"];
					
						if (aServerStatusInfo.node == recommend)
						{
							aServerStatusInfo.isRecommend = true;
							serverIsRecommend = aServerStatusInfo; //推荐服务器
						}
						else
						{
							aServerStatusInfo.isRecommend = false;
						}
						aServerStatusInfo.isContest = theSelectNode == ping;
					
						// Remembers the first non-full server, in the enumeration order of nodes,
						// as the last fallback.
						if (firstAviServer == null && !aServerStatusInfo.IsServerFull())
						{
							firstAviServer = aServerStatusInfo; //第一个可用的服务器
						}
					
						aServerStatusInfo.delay = 0;
						status.serverList.Add(aServerStatusInfo);
					
						// JSON object keys are unique, so at most one entry matches the last used
						// node; a full server is not chosen even if it was the last one used.
						if (status.lastLogServerNode == theSelectNode && !aServerStatusInfo.IsServerFull())
						{
							got = true;
							status.selectedServer = aServerStatusInfo; //找到上次的服务器则设置为选中
						}
					}
				}
			
			
			
				// Choice order is last used node, then the recommended server, then the first
				// non-full one. Example: last node missing and recommended full gives
				// firstAviServer; if every server is full that is null, so selectedServer becomes
				// null.
				if (!got) // 没找到之前选中的服务器
				{
					if (serverIsRecommend != null && !serverIsRecommend.IsServerFull())
					{
						status.selectedServer = serverIsRecommend; // 设置为推荐服务器
					}
					else
					{
						status.selectedServer = firstAviServer; // 设置为第一个可用的服务器
					}
				}

				// 设置分区界限
				JsonData thresholdData = data["threshold"];
				// The shared threshold list is emptied and refilled from this response, keeping
				// nothing from an earlier one.
				Util.DelayList.Clear();
				for (int i = 0; i < thresholdData.Count; i++)
				{
					Util.DelayList.Add((uint)(long)thresholdData[i]);
				}
			
				status.fetchingServerListFail = false;
				status.serverListDataOk = true;
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
				status.serverList.Clear();
			}

		
		
			status.IncreaseVersion();
		}


		public void RequestServerListError() // 请求服务器列表失败
		{
			status.fetchingServerListFail = true;
			status.serverListDataOk = false;
			status.IncreaseVersion();
		}

		/// <summary>
		/// Updates every entry with this node; a delay above 10000 disables the server instead of
		/// being stored, so 12000 sets enable to false and leaves delay at its earlier value, while
		/// 250 is stored as the delay.
		/// </summary>
		public void UpdateServerDelayStatus(string node, float delay)
		{
			foreach (var serverInfo in status.serverList)
			{
				if (node == serverInfo.node)
				{
					if (delay > 10000)
					{
						// 服务器超时屏蔽掉
						serverInfo.enable = false;
					}
					else
					{
						serverInfo.delay = delay;
					}
				}
			}

			status.IncreaseVersion();
		}

		/// 以下是选择账号部分的行为
		public void LoadAccountFromStoredFile()
		{
			// Replaces accountList from the file, which comes back empty if the file is missing or
			// unreadable. The account named by LastLoggedUserName is selected, matched without
			// case; otherwise the first entry, the most recently saved one.
			string storeFilePath = statusManager.status.accountStorePath;
			status.accountList = AccountManagerHelper.LoadAccountInfosFromFile(storeFilePath);

			string lastUser = PlayerPrefs.GetString("LastLoggedUserName", "");
			foreach (var account in status.accountList)
			{
				if (account.username.ToLower() == lastUser.ToLower())
				{
					SelectAccount(account.username);
					break;
				}
			}

			if (status.selectedAccount == null && status.accountList.Count > 0)
			{
				// 默认选择列表第一个
				SelectAccount(status.accountList[0].username);
			}

			// 读取是否保存password,没有保存数据的话,则没有保存
			status.rememberPassword = !PlayerPrefs.HasKey("NotToRemeberPassword");

			status.IncreaseVersion();
		}

		/// <summary>
		/// Adds or updates an account by lowercase name and moves it to the front, so the list
		/// stays ordered by most recent save. Example: [a, b, c] with AddOneAccount("C", ...)
		/// updates c and gives [c, a, b]. Each call rewrites the file.
		/// </summary>
		public void AddOneAccount(string name, string md5Password, int passwordBit)
		{
			AccountInfo info = new AccountInfo();
			info.username = name.ToLower();
			info.md5Password = md5Password;
			info.passwordBit = passwordBit;

			bool isFind = false;
			AccountInfo targetAccountInfo = null;
			for (int i = 0; i < status.accountList.Count; i++)
			{
				if (status.accountList[i].username.ToLower() == info.username.ToLower())
				{
					isFind = true;
					status.accountList[i].username = info.username.ToLower();
					status.accountList[i].md5Password = info.md5Password;
					status.accountList[i].passwordBit = info.passwordBit;
					targetAccountInfo = status.accountList[i];
					break;
				}
			}

			if (!isFind)
			{
				status.accountList.Insert(0, info);
			}
			else
			{
				status.accountList.RemoveAt(status.accountList.IndexOf(targetAccountInfo));
				status.accountList.Insert(0, targetAccountInfo);
			}

			status.IncreaseVersion();

			__SaveAccountToStoredFile();
		}

		public void RemoveAccout(string name)
		{
			// Removes only the first entry matching without case; if it was the selected account,
			// the selection and both input fields are cleared too.
			for (int i = 0; i < status.accountList.Count; i++)
			{
				if (status.accountList[i].username.ToLower() == name.ToLower())
				{
					status.accountList.RemoveAt(i);
					break;
				}
			}

			if (status.selectedAccount != null && status.selectedAccount.username.ToLower() == name.ToLower())
			{
				status.selectedAccount = null;
				status.username = "";
				status.password = "";
			}

			status.IncreaseVersion();

			__SaveAccountToStoredFile();
		}

		/// <summary>
		/// status.password gets asterisks of the stored length, not the password, so the field
		/// shows only a mask; a real password comes back only through UpdateUserNameAndPassword.
		/// With no match the current selection stays, but the account panel is still closed.
		/// </summary>
		public void SelectAccount(string name)
		{
			for (int i = 0; i < status.accountList.Count; i++)
			{
				if (status.accountList[i].username.ToLower() == name.ToLower())
				{
					status.selectedAccount = status.accountList[i];
					status.password = new string('*', status.selectedAccount.passwordBit);
					status.username = status.accountList[i].username;
					break;
				}
			}

			status.popAccountPanel = false;
			status.IncreaseVersion();
		}

		public void ChangeAccountChoosePanelStatus(bool s = true)
		{
			status.popAccountPanel = s;
			status.IncreaseVersion();
		}

		public void ChangeLngPanelStatus(bool s)
		{
			status.popLngPanel = s;
			status.IncreaseVersion();
		}

		public void ChangePauseMenuStatus(bool s = true) // 更改暂停菜单的行为
		{
			status.popPauseMenu = s;
			status.IncreaseVersion();
		}

		public void ChangeAnnouncementStatus(bool s = true) // 更改公告的行为
		{
			status.popAnnocement = s;
			status.IncreaseVersion();
		}

		public void ShowNextAnnounce() // 显示下一条未显示的公告，没有则关闭公告
		{
			// Does not mark the announcement consumed, so repeated calls show the same one until
			// its consumed flag is set.
			status.displayAnno = GameController.manager.csMsgMan.annos.Find(a => !a.consumed);
			status.popAnnocement = status.displayAnno != null;
			status.IncreaseVersion();
		}

		// 消除错误信息
		public void DismissError()
		{
			status.errorMsg = "";
			status.hasError = false;
			status.IncreaseVersion();
		}

		// 将账号存储到文件中
		private void __SaveAccountToStoredFile()
		{
			// File errors are logged and swallowed, so after a failed write the in-memory list can
			// differ from the file.
			try
			{
				AccountManagerHelper.SaveAccountToFile(statusManager.status.accountStorePath, status.accountList);
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
			}

		}
	}

	// DES加密帮助器，用来将账号保存到文件中．
	static class AccountManagerHelper
	{
		/// <summary>
		/// Key and IV for both Encode and Decode; each must encode to the 8 bytes DES takes, and
		/// changing them makes every saved file fail to decode, which LoadAccountInfosFromFile
		/// answers by deleting it.
		/// </summary>
		static string KEY_64 = "<DESKEY>";
		static string IV_64 = "<DES_IV>";

		/// <summary>
		/// Base64 to DES decryption to text. Returns null for invalid Base64, while a bad key or
		/// padding throws instead; either way the caller's Split fails into its catch.
		/// </summary>
		static string Decode(string data)
		{
			System.IO.MemoryStream memoryStream;
			System.Security.Cryptography.DESCryptoServiceProvider iscp =
				new System.Security.Cryptography.DESCryptoServiceProvider();
			byte[] keyByte = System.Text.Encoding.ASCII.GetBytes(KEY_64);
			byte[] ivByte = System.Text.Encoding.ASCII.GetBytes(IV_64);
			byte[] inputByteArray;
			try
			{
				inputByteArray = System.Convert.FromBase64String(data);
			}
			catch
			{
				return null;
			}

			memoryStream = new System.IO.MemoryStream(inputByteArray);
			System.Security.Cryptography.CryptoStream cst =
				new System.Security.Cryptography.CryptoStream(memoryStream,
					iscp.CreateDecryptor(keyByte, ivByte),
					System.Security.Cryptography.CryptoStreamMode.Read);
			System.IO.StreamReader cr = new System.IO.StreamReader(cst);
			string result = cr.ReadToEnd();
			return result;
		}

		/// <summary>
		/// Each line is one encrypted "username,md5Password,passwordBit" record. A missing file
		/// gives an empty list; any line that fails to decode, has fewer than three fields or a
		/// non-integer length discards the whole file, deletes it and returns an empty list.
		/// </summary>
		public static List<AccountInfo> LoadAccountInfosFromFile(string path)
		{
			System.IO.StreamReader sr = null;
			try
			{
				sr = System.IO.File.OpenText(path);
			}
			catch
			{
				return (new List<AccountInfo>());
			}

			List<AccountInfo> list = new List<AccountInfo>();
			string line;
			try
			{
				while ((line = sr.ReadLine()) != null)
				{
					string[] vals = Decode(line).Split(',');
					AccountInfo info = new AccountInfo();
					info.username = vals[0];
					info.md5Password = vals[1];
					info.passwordBit = int.Parse(vals[2]);
					list.Add(info);
				}
			}
			catch
			{
				sr.Close();
				list.Clear();
				try
				{
					System.IO.File.Delete(path);
				}
				catch
				{
				}

				return list;
			}

			sr.Close();
			return list;
		}

		/// <summary>
		/// The writer is flushed into the crypto stream before FlushFinalBlock adds the last padded
		/// block; GetBuffer is cut to ms.Length because the backing buffer can be longer than the
		/// data.
		/// </summary>
		static string Encode(string data)
		{
			byte[] byKey = System.Text.Encoding.ASCII.GetBytes(KEY_64);
			byte[] byIV = System.Text.Encoding.ASCII.GetBytes(IV_64);

			System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider =
				new System.Security.Cryptography.DESCryptoServiceProvider();
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.Security.Cryptography.CryptoStream cst =
				new System.Security.Cryptography.CryptoStream(ms,
					cryptoProvider.CreateEncryptor(byKey, byIV),
					System.Security.Cryptography.CryptoStreamMode.Write);
			System.IO.StreamWriter sw = new System.IO.StreamWriter(cst);
			sw.Write(data);
			sw.Flush();
			cst.FlushFinalBlock();
			sw.Flush();
			return System.Convert.ToBase64String(ms.GetBuffer(), 0, (int) ms.Length);
		}

		public static void SaveAccountToFile(string path, List<AccountInfo> accountInfoList)
		{
			// Creates the directory if needed, then overwrites the file with one encrypted line
			// per account, in list order.
			System.IO.DirectoryInfo dirInfo = new System.IO.FileInfo(path).Directory;
				dirInfo.Create();
			using (System.IO.FileStream aFile = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(aFile))
			{
				for (int i = 0; i < accountInfoList.Count; i++)
				{
					string line = accountInfoList[i].username + "," +
							accountInfoList[i].md5Password + "," + accountInfoList[i].passwordBit;
					sw.WriteLine(Encode(line));
				}
			}
		}
	}
}
