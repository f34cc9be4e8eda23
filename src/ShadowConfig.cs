/*
 * Runs a model's shadow object through a small state machine. Play and Stop show or hide it,
 * DoHide, DoScaleReduction or DoFadeOut choose an effect, and repeated ShadowUpdate calls advance
 * that effect using countTime, which grows by Time.deltaTime. Every update writes modelAlpha into
 * the child skinned mesh material's "_Blend" float. GetSize maps a skeleton type to a configured
 * size.
 */
using UnityEngine;

public class ShadowConfig : MonoBehaviour {

//=========================================
//モデルの起動影の起動;
//=========================================
    [System.Serializable]
    public class Size
    {
        public MonsterModelData.Skeleton sk = MonsterModelData.Skeleton.Only1_e;
        public float size = 1.0f;
    }
    
    private Renderer comp;
    private Material material = null;
    private State state = State.Stop_e;
    private float countTime = 0.0f;
    public float modelAlpha = 1.0f;
    
    /// <summary>
    /// Searched in order by GetSize, so the first entry whose sk matches wins.
    /// </summary>
    public Size[] size = new Size[9];
    
    public float DefaltScale
    {
        get;
        set;
    }
    
    void Start(){
        if(comp == null){
            comp = GetComponentInChildren<SkinnedMeshRenderer>();
            // Renderer.material gives this renderer its own material instance, so the _Blend
            // writes below affect only this shadow.
            material = comp.material;
        }
    }
    
    public float GetSize(MonsterModelData.Skeleton sk){
            for(int i = 0; i < size.Length; i++){
                if(size[i].sk == sk){
                    return size[i].size;
                }
            }
            // Skeletons with no matching entry fall back to size 1.
            return 1.0f;
    }
    
    public void ShadowUpdate () {
        
        countTime += Time.deltaTime;
	    switch(state){
    	    case State.Hide_e:
    	        // Moves the shadow below the scene and deactivates it; switching to End_e makes
    	        // this run once.
    	        transform.position = new Vector3(0,-10,0);
    	        VersionUtility.SetActive(this.gameObject,false);
    	        state = State.End_e;
    	    break;
    	    case State.ScaleReduction_e:
        	    // Lerp clamps t, so scale goes from DefaltScale to 0.5 over 0.3 s (DefaltScale 1
        	    // at 0.15 s gives 0.75); the clamp only matters when DefaltScale is below 0.5.
        	    float param = Mathf.Lerp(DefaltScale,0.5f,countTime/0.3f);
        	    if(param < 0.5f ){
            	    param = 0.5f;
            	}
    	        transform.localScale = new Vector3(param,param,param);
    	    break;
    	    case State.FadeOut_e:
    	        // Alpha falls linearly over 0.5 s (0.25 s gives 0.5); at zero the state ends,
    	        // though later updates still write the alpha.
    	        modelAlpha = Mathf.Lerp(1.0f,0.0f,countTime/0.5f);
    	        if(modelAlpha <= 0.0f){
    	            modelAlpha =0.0f;
    	            state = State.End_e;
    	        }
    	    break;
    	}

         if(material != null){
            material.SetFloat("_Blend",modelAlpha);
        }
    }
    
    public void Play(){
        transform.localScale = new Vector3(DefaltScale,DefaltScale,DefaltScale);
        VersionUtility.SetActive(this.gameObject,true);
    }
    public void Stop(){
        VersionUtility.SetActive(this.gameObject,false);
    }
    
    public void DoHide(){
        countTime = 0.0f;
        state = State.Hide_e;
    }
    
    public void DoScaleReduction(){
        state = State.ScaleReduction_e;
    }
    
    public void DoFadeOut(){
        countTime = 0.0f;
        state = State.FadeOut_e;
    }
    
    private enum State
    {
        Stop_e = 0,
        Idle_e,
        ScaleReduction_e,
        Hide_e,
        FadeOut_e,
        End_e,
    }
}
