/*
 * Prepares a level prefab when it loads. Awake swaps the placeholder Finish child for a Finish
 * prefab snapped to the ground beneath it, joins consecutive EdgeCollider2D pieces end to start,
 * and gives random parameters to any TerrainGenerator that has none set before calling its Init.
 * Start then applies the style from GlobalManager.GetLevelStyle to the camera's children and the
 * terrain materials.
 */
using UnityEngine;

public class Level : MonoBehaviour {

    public GameObject finish, flipTipMilestone;

    void Awake() {
        GameObject tempfinish = GetComponentInChildren<Finish>().gameObject;

        finish = Instantiate(Resources.Load("Finish") as GameObject);

        // Casts from 100 units above the placeholder straight down through up to 1000 units,
        // hitting only the ground layer.
        RaycastHit2D hit = Physics2D.Raycast(tempfinish.transform.position + Vector3.up * 100, Vector3.down, 1000, LayerMask.GetMask("ground"));

        finish.transform.position = hit.point + hit.normal * 0.02f;

        // Atan2(x, y) is the normal's angle from straight up; flat ground with normal (0, 1) gives
        // 0, so the X rotation is 90.
        finish.transform.eulerAngles = new Vector3(Mathf.Atan2(hit.normal.x, hit.normal.y) * 180 / Mathf.PI + 90, 90, 0);

        Destroy(tempfinish);

        EdgeCollider2D[] eds = GetComponentsInChildren<EdgeCollider2D>();

        for(int i = 0; i < eds.Length; i++) {
            EdgeCollider2D d = eds[i];
            if (i + 1 < eds.Length) {
                EdgeCollider2D nextD = eds[i + 1];

                Vector2[] v2 = nextD.points;

                // Moves each piece's first point onto the previous piece's last point, converting
                // through world space because the pieces have their own transforms. The edited
                // array is assigned back because changes to the points array only take effect when
                // assigned.
                v2[0] = nextD.transform.InverseTransformPoint(d.transform.TransformPoint(d.points[d.points.Length - 1]));

                nextD.points = v2;
            }
        }

        foreach(EdgeCollider2D ed in eds) {
            TerrainGenerator tg = ed.GetComponent<TerrainGenerator>();
            if(tg) {
                // An angleDelta of exactly 0 marks a generator with no parameters set in the
                // prefab.
                if(tg.angleDelta == 0.0f) SetTerrainParams(tg);
                tg.Init();
            }
        }
    }

    void SetTerrainParams(TerrainGenerator tg) {
        // The range grows 0.015 per level plus a random ±0.1; e.g. level 20 gives about 1.63, and
        // the 1.92 cap applies from about level 40 onward.
        tg.angleRange = 1.33f + GlobalManager.GetCurrentLevel() * 0.015f + Random.Range(-0.1f, 0.1f);
        tg.angleRange = Mathf.Min(tg.angleRange, 1.92f);

        // The integer Range excludes its maximum, so r is 0 to 3 and exactly one case runs; only
        // case 3 sets angleChangeChance.
        int r = Random.Range(0, 4);
        switch (r) {
            case 0:
                {
                    tg.angleDelta = 0.2f + Random.Range(-0.05f, 0.05f);
                    tg.segLength = 0.4f + Random.Range(0.0f, 0.3f);
                    break;
                }
            case 1:
                {
                    tg.angleDelta = 0.5f + Random.Range(-0.2f, 0.2f);
                    tg.segLength = 1.7f + Random.Range(0.0f, 0.6f);
                    break;
                }
            case 2:
                {
                    tg.angleDelta = 0.1f + Random.Range(-0.05f, 0.05f);
                    tg.segLength = 1.3f + Random.Range(0.0f, 0.6f);
                    break;
                }
            case 3:
                {
                    tg.angleDelta = 1.0f + Random.Range(-0.05f, 0.05f);
                    tg.segLength = 1.5f + Random.Range(0.0f, 0.3f);
                    tg.angleChangeChance = Random.Range(0.1f, 0.5f);
                    break;
                }
        }
    }

    // Use this for initialization
    void Start() {
        Transform camera = Camera.main.transform;

        for (int i = 0; i < camera.childCount; i++) {
            // Only the camera child whose index equals the style stays active.
            camera.GetChild(i).gameObject.SetActive((i == GlobalManager.GetLevelStyle()));
        }

        foreach (TerrainPiece tl in GetComponentsInChildren<TerrainPiece>()) {
            tl.GetComponent<MeshRenderer>().material = Resources.Load("Terrain" + GlobalManager.GetLevelStyle()) as Material;
        }
    }

    // Update is called once per frame
    void Update() {

    }
}
