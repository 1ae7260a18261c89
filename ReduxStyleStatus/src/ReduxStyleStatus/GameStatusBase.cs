/*
 * Version-stamped state nodes and the components that poll them. Each GameStatusBase keeps a
 * counter that changes on every mutation and walks up through its parents. Each node also
 * registers itself in a static list, so Refresh can bump every node ever built. UIComponent
 * records the last version it saw for each watched node and reports whether any of them changed
 * since its previous check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ReduxStyleStatus;

namespace ReduxStyleStatus{

    public class UIComponent: MonoBehaviour{
        private List<GameStatusBase> interestedStatus = new List<GameStatusBase>();
        private List<UInt64> interestedRecentVersion = new List<UInt64>();
        public void WatchForStatus(GameStatusBase b){
            interestedStatus.Add(b);
            interestedRecentVersion.Add(0);
        }

        public void WatchForStatus(params GameStatusBase[] bs){
            foreach(GameStatusBase status in bs){
                WatchForStatus(status);
            }
        }

        /// <summary>
        /// Reading this stores each node's current version, so a second read with no mutation in
        /// between returns false. New watches start at 0 while nodes start at 1, so the first read
        /// after WatchForStatus is true.
        /// </summary>
        public bool isDirty{
            get{
                var ret = false;
                var length = interestedStatus.Count;
                for(var j = 0; j < length; j ++){
                    if(interestedStatus[j].GetVersion() != interestedRecentVersion[j]){
                        ret = true;
                    }
                    interestedRecentVersion[j] = interestedStatus[j].GetVersion();
                }
                return ret;
            }
        }
    }


    public class GameStatusBase: IGameStatus{
        private UInt64 versionStam = 1;
        [NonSerialized]
        public GameStatusBase parent;
                public GameStatusBase(GameStatusBase p){
                    parent = p;

                    allStatusLst.Add(this);
                }

        public virtual UInt64 GetVersion(){
            return versionStam;
        }
        public virtual void IncreaseVersion(){
            versionStam ++;
            if(parent != null){
                parent.IncreaseVersion();
            }
        }

        /// <summary>
        /// Bumps only this node and leaves parents alone; Refresh relies on this because it already
        /// visits every node itself.
        /// </summary>
        public virtual void _IncreaseVersion(){
            versionStam ++;
        }
    
        private static List<GameStatusBase> allStatusLst = new List<GameStatusBase>();

        public static void Refresh(){
            foreach(GameStatusBase s in allStatusLst){
                s._IncreaseVersion();
            }
        }
    }
}
