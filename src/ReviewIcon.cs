/*
 * Looks up a book's data by ID and shows its review icons. If the data holds a review ID or a
 * rating, each object in reviewIcon gets a texture. Otherwise the object is deactivated and
 * isActive is cleared. Textures come from SetTextureArray, or from Resources when none were given.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ReviewIcon : MonoBehaviour {


    public Hashtable data; 
    public bool isActive;
    public GameObject[] reviewIcon;
    private Texture2D[] iconTexture;

    public ReviewIcon(){
        isActive = true;
    }

		public virtual void SetBookID (string id){
        data = AppManager.instance.DataManager().GetBookData(id);
      	
        // && binds tighter than ||, so the icon hides only when the data is null or both keys are
        // missing.
        if (data == null || !data.ContainsKey("reviewID") && !data.ContainsKey("rating")){    
            gameObject.SetActiveRecursively(false);
            isActive = false;
        }
        else
        {
            for (int i=0; i < reviewIcon.Length; ++i)  {
                reviewIcon[i].renderer.material.mainTexture = GetTexture(i);
            }
        }
    }

    public virtual void SetTextureArray(Texture2D[] array){
        iconTexture = array;
    }
    
		public virtual Texture2D GetTexture(int index){
        // Any array shorter than three is replaced by the three loaded textures.
        if(iconTexture == null || iconTexture.Length < 3){
            iconTexture = new Texture2D[3];
            iconTexture[0] = Resources.Load("Icons/review_tag_64", typeof( Texture2D) ) as Texture2D;
            iconTexture[1] = Resources.Load("Icons/star_on_64", typeof( Texture2D) ) as Texture2D;
            iconTexture[2] = Resources.Load("Icons/star_off_64", typeof( Texture2D) ) as Texture2D;
        }
                 
        if(index == 0){
           return (data.ContainsKey("reviewID")) ? iconTexture[0] : null; 
        }
        else{
            var rating = 0;
            if(data.ContainsKey("rating") && Boo.Lang.Runtime.RuntimeServices.ToBool(data["rating"])){
                rating = int.Parse(data["rating"].ToString());
                // Slot i shows a filled star when rating ≥ i; with rating 3, slots 1–3 are on and
                // slot 4 is off.
                if(rating > index-1){
                    return iconTexture[1];
                }
            }
            return iconTexture[2];
        }
    }

		public virtual void Main (){}
}
