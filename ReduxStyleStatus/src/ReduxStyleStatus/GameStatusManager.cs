/*
 * Holds the single GameStatus tree and a cache of reducers, the objects that read and change it.
 * GetReducer creates each reducer type once, keyed by its short type name without namespace, and
 * returns that same instance on later calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ReduxStyleStatus;

namespace ReduxStyleStatus{
    public class RootReducer: IReducer{
        public GameStatusManager statusManager;
        GameStatusBase IReducer.GetTargetStatus(){
            return statusManager.status;
        }
        public GameStatus GetCurrentStatus(){
            return statusManager.status;
        }
    }

    public class GameStatusManager{
        public GameStatus status;
        public Dictionary<string, IReducer> reducers;

        private GameStatusManager(){
            status = new GameStatus();
            reducers = new Dictionary<string, IReducer>();
        }

        private static GameStatusManager man;


        /// <summary>
        /// Creates the manager, and with it the whole state tree, on the first call.
        /// </summary>
        public static GameStatusManager Inst(){
            if(man == null){
                man = new GameStatusManager();
            }
            return man;
        }

        public T GetReducer<T>() where T: RootReducer{
            string name = typeof(T).Name;
            if(!reducers.ContainsKey(name)){
                // The type needs a public parameterless constructor. statusManager is set only
                // after that constructor has run, so a reducer constructor that needs the manager
                // fetches it through Inst.
                T r = (T)Activator.CreateInstance(typeof(T));
                r.statusManager = this;
                reducers[name] = r;
            }
            return (FindReducer(name) as T);
        }

        private IReducer FindReducer(string className){
            return reducers[className];
        }
    }
}
