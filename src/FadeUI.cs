/*
 * Drives a cutout fade: setting Range passes the value to the material's _Range, renders the
 * source texture into the render texture through that material, and refreshes the Mask.
 */
using UnityEngine;
using UnityEngine.UI;

// フェードさせたいオブジェクト
[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(Mask))]
public class FadeUI : MonoBehaviour, IFade {
    [SerializeField, Range(0f, 1f)]
    private float cutoutRange = 0;
    [SerializeField]
    private Material mat;      //生成したマテリアル
    [SerializeField]
    private RenderTexture rt;  //生成したRenderTexture
    [SerializeField]
    private Texture texture;   //参照するテクスチャ

    public float Range {
        get { return cutoutRange; }
        set {
            cutoutRange = value;
            UpdateMaskCutout(cutoutRange);
        }
    }

    private void UpdateMaskCutout(float range) {
        mat.SetFloat("_Range", range);
        // Blit writes texture into rt through mat, so mat and rt must be assigned before Range is
        // first set.
        Graphics.Blit(texture, rt, mat);

        // UpdateMaskCutoutを呼び出すたびにMaskを一旦無効にしてから有効にして更新
        Mask mask = GetComponent<Mask>();
        mask.enabled = false;
        mask.enabled = true;
    }
}
