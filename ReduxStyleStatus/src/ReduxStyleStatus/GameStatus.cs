/*
 * Builds the root game state, a node with no parent. It creates each feature slice with itself as
 * the parent, so a version bump on any slice also bumps the root. It also holds the path of the
 * saved account file under Unity's persistent data folder.
 */
using UnityEngine;
using ReduxStyleStatus;
using System.IO;


namespace ReduxStyleStatus{
    public class GameStatus: GameStatusBase{
        public string accountStorePath = Path.Combine(Application.persistentDataPath, "SaveAccount/AccountInfo.txt");
        public LoginStatus loginStatus;
        public IndexStatus indexStatus;
        public WorkoutStatus workoutStatus;
        public RoadChanllengeStatus roadStatus;
        public HomePageStatus homePageStatus;
        public CommonStatus commonStatus;


        public GameStatus():base(null){
            loginStatus = new LoginStatus(this);
            indexStatus = new IndexStatus(this);
            workoutStatus = new WorkoutStatus(this);
            roadStatus = new RoadChanllengeStatus(this);
            homePageStatus = new HomePageStatus(this);
            commonStatus = new CommonStatus(this);
        }
    }
}
