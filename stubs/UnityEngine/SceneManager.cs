// Stand-in for the engine's UnityEngine.SceneManagement (engine stand-in): levels are the "empty" levels of Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	public struct Scene
	{
		internal string m_Name;
		internal int m_Index;

		public string name
		{
			get { return m_Name; }
		}

		public int buildIndex
		{
			get { return m_Index; }
		}

		public bool isLoaded
		{
			// Always true here, even for a default Scene with no name, which Unity reports as not
			// loaded.
			get { return true; }
		}

		public bool IsValid()
		{
			return m_Name != null;
		}
	}

	public class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene { m_Name = Application.loadedLevelName, m_Index = Application.loadedLevel };
		}

		public static void LoadScene(string sceneName)
		{
			Application.LoadLevel(sceneName);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			Application.LoadLevel(sceneBuildIndex);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return Application.LoadLevelAsync(sceneName);
		}
	}
}
