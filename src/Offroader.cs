/*
 * Drives a two-wheeled soft-body vehicle and its engine sound. Start joins the hull to each wheel
 * Blob's center vertex with a sprung WheelJoint2D and a DistanceJoint2D that caps their separation
 * at 0.3. Ride, given whether the throttle is held, ramps the shared torque field, and Update
 * applies that torque to both wheel centers and decays it every frame. Time since the last ground
 * contact of both wheels and the hull decides whether the car counts as airborne, which gates spin
 * and the heavier in-air mass. Three AudioSources pass the start, Razgon, drag, running, standby
 * and stop clips between them, each scheduling the next clip to follow the current one. Collisions
 * raise flip, impact and death events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using CodeStage.AntiCheat.ObscuredTypes;

public class Offroader : MonoBehaviour {
  public delegate void CollisionHandler(GameObject sender);
  public event CollisionHandler CollisionHappens;
  public delegate void DieHandler();
  public event DieHandler OnDie;
  /// <summary>
  /// WheelTouch raises this with backflip true when hull rotation rose by more than 210 degrees
  /// since the last wheel contact, or false when it fell by more than 210, and with count 2 past
  /// 480.
  /// </summary>
  public delegate void FlipHandler(bool backflip = false, int count = 1);
  public event FlipHandler OnFlip;
  public GameObject flag;
  public byte[] flagBytes;
  int jumpCounter = 0;
  public float maxTorque;
  public float torque;
  public float acceleration;
  public float suspensionFrequency;
  /// <summary>
  /// Used both as the crossfade length and as the scheduled end of the source that fades out.
  /// </summary>
  float soundFadeTime = 0.2f;
  public List<GameObject> wheels = new List<GameObject>();
  public Hull hull;
  public bool spin;
  public bool inAir;
  /// <summary>
  /// Hull rotation in degrees recorded at the last wheel contact; WheelTouch measures flips against
  /// it.
  /// </summary>
  float lastRegisteredRot = 0f;
  /// <summary>
  /// Set once by Die; after that Update neither reads input nor applies torque.
  /// </summary>
  bool dead = false;
  bool onRoof = false;
  /// <summary>
  /// Read in Start before any hit tints the hull, so ReturnToDefColor has a target to ease back to.
  /// </summary>
  Color hullColor;
  public List<GameObject> lights = new List<GameObject>();
  AudioClip soundStart;
  AudioClip soundRazgon;
  AudioClip soundRunning;
  AudioClip soundStandBy;
  AudioClip soundDrag;
  AudioClip soundStop;
  /// <summary>
  /// motorSourceRazgon plays the start clip and then Razgon, motorSourceDrag plays drag, and
  /// motorSource plays the standby or running loop or the one-shot stop clip, usually delayed until
  /// the other clip ends.
  /// </summary>
  AudioSource motorSourceRazgon;
  AudioSource motorSourceDrag;
  AudioSource motorSource;
  public AudioSource hullSource;
  public bool impact;

  /// <summary>
  /// StartMotor runs in Awake so the audio sources exist before Ride, StopMotor or the sound
  /// methods read them.
  /// </summary>
  void Awake () {
    StartMotor();
  }
  

  public void Start () {
    Debug.Log("offroader start");
    hullColor = hull.GetComponent<MeshRenderer>().material.color;
    foreach (WheelVisual wb in GetComponentsInChildren<WheelVisual>()) {
      // Wheel visuals keep only their depth and are moved to x = y = 0 with no rotation.
      wb.transform.position = new Vector3(0f, 0f, wb.transform.position.z);
      wb.transform.rotation = Quaternion.identity;
    }
    wheels[0].GetComponent<Wheel>().Collide += new Wheel.CollisionHandler(WheelTouch);
    wheels[1].GetComponent<Wheel>().Collide += new Wheel.CollisionHandler(WheelTouch);
    hull.Collide += new Hull.CollisionHandler(HullTouchesGround);
    // Both wheel joints share this suspension: 30 Hz, damping 0.9, axis at 90 degrees.
    JointSuspension2D js = new JointSuspension2D();
    js.frequency = 30;
    js.dampingRatio = 0.9f;
    js.angle = 90f;
    WheelJoint2D hullWheelJoint = hull.gameObject.AddComponent<WheelJoint2D> ();
    hullWheelJoint.autoConfigureConnectedAnchor = true;
    hullWheelJoint.connectedBody = wheels [0].GetComponent<Blob> ().centerVertex.GetComponent<Rigidbody2D> ();
    // Anchors are the wheels' current positions in hull space, so the joints hold the layout the
    // car starts with.
    hullWheelJoint.anchor = hull.transform.InverseTransformPoint (new Vector2 (wheels [0].transform.position.x, wheels [0].transform.position.y));
    hullWheelJoint.suspension = js;
    WheelJoint2D hullWheelJoint2 = hull.gameObject.AddComponent<WheelJoint2D> ();
    hullWheelJoint2.autoConfigureConnectedAnchor = true;
    hullWheelJoint2.connectedBody = wheels [1].GetComponent<Blob> ().centerVertex.GetComponent<Rigidbody2D> ();
    hullWheelJoint2.anchor = hull.transform.InverseTransformPoint (new Vector2 (wheels [1].transform.position.x, wheels [1].transform.position.y));
    hullWheelJoint2.suspension = js;
    // These joints only limit the maximum distance, to 0.3, so the wheels can come closer but not
    // pull further from their anchors.
    DistanceJoint2D wheel1Joint = hull.gameObject.AddComponent<DistanceJoint2D>();
    wheel1Joint.connectedBody = wheels[0].GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>();
    wheel1Joint.anchor = hull.transform.InverseTransformPoint(wheels[0].transform.position);
    wheel1Joint.autoConfigureDistance = false;
    wheel1Joint.distance = 0.3f;
    wheel1Joint.maxDistanceOnly = true;
    DistanceJoint2D wheel2Joint = hull.gameObject.AddComponent<DistanceJoint2D>();
    wheel2Joint.connectedBody = wheels[1].GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>();
    wheel2Joint.anchor = hull.transform.InverseTransformPoint(wheels[1].transform.position);
    wheel2Joint.autoConfigureDistance = false;
    wheel2Joint.distance = 0.3f;
    wheel2Joint.maxDistanceOnly = true;
  }

  private void FixedUpdate() {
    GameObject wheel = wheels [0];
    float wheelAngVel = wheel.GetComponent<Blob> ().centerVertex.GetComponent<Rigidbody2D> ().angularVelocity;
    // Dust is thrown when the front wheel spins hard relative to hull speed. Example: angular
    // velocity -400 gives a threshold of 30, so particles launch while hull x-velocity is below
    // 30, and only because -400 is below -200.
    if ((hull.GetComponent<Rigidbody2D>().velocity.x < -1.5f * wheelAngVel / 20f)
      && (wheelAngVel < -200f)) {
      wheel.GetComponent<Wheel>().LaunchParticlesLeft();
    } else {
      wheel.GetComponent<Wheel>().StopParticles();
    }
  }


  public void Ride (bool ride) {
    float timeToAir = 0.1f;
    // Airborne means more than 0.1 s without contact for both wheels and the hull, and only counts
    // while config_spin is on.
    inAir = (((Time.time - wheels[0].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
      ((Time.time - wheels [1].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
      ((Time.time - hull.groundTouchTime) > timeToAir) && 
      ObscuredPrefs.GetBool ("config_spin"));
    Rigidbody2D hullRigidbody = hull.GetComponent<Rigidbody2D> ();
    if (ride) {
      if (motorSource) {
        // The Razgon sound starts only if that source is idle or still on the start clip and the
        // main source is idle or on standby, so repeated calls while revving don't restart it.
        if ((!motorSourceRazgon.isPlaying) || (motorSourceRazgon.clip == soundStart)) {
          if ((!motorSource.isPlaying) || (motorSource.clip == soundStandBy)) {
            StartRazgonSound();
          }
        }
      }
      if (Mathf.Abs(torque) < maxTorque) {
        // Each call pushes torque further negative by 300 plus a term growing with current torque,
        // capped at acceleration. Example: acceleration 500 and torque -1000 give 300 + 200 = 500,
        // so torque becomes -1500. The limit is checked before the step, so one step can pass
        // maxTorque.
        float torqueDif = 300 + (Mathf.Abs(torque) / acceleration * 100);
        torqueDif = Mathf.Min (acceleration, torqueDif);
        torque -= torqueDif;
      }
      if (spin) {
        if (Mathf.Abs (hullRigidbody.angularVelocity) < 440) {
          // dir is the sign of the current spin, so torque only boosts rotation already under way,
          // up to 440 deg/s; a hull with zero angular velocity gets none.
          float dir = hullRigidbody.angularVelocity == 0 ? 0 : hullRigidbody.angularVelocity / Mathf.Abs (hullRigidbody.angularVelocity);
          hullRigidbody.AddTorque (1600 * dir);
        }
      }
    } else {
      if (inAir) {
        // Releasing the throttle in the air raises mass to 20 and cuts angular velocity to 10%,
        // damping rotation; on the ground mass goes back to 3.
        hullRigidbody.mass = 20;
        hullRigidbody.angularVelocity *= 0.1f;
      } else {
        hullRigidbody.mass = 3;
      }
      if (!motorSourceDrag.isPlaying) {
        if ((!motorSource.isPlaying) || (motorSource.clip == soundRunning)) {
          StartDragSound();
        }
      }
      foreach (GameObject wheel in wheels) {
        // While coasting, each call removes 20% of every wheel's spin.
        wheel.GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>().angularVelocity *= 0.8f;
      }
    }
  }


  void Update () {
    if (dead) {
      return;
    }
    float timeToAir = 0.1f;
    // With autoSpin, spin tracks airborne state every frame. Otherwise a press while airborne sets
    // it, provided config_spin and config_touchInAirToSpin are both on, and release clears it.
    if (ObscuredPrefs.GetBool ("config_autoSpin")) {
      spin = ((Time.time - wheels[0].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
              ((Time.time - wheels[1].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
              ((Time.time - hull.groundTouchTime) > timeToAir);
    }

    if (Input.GetMouseButtonDown (0)) {
      if (!ObscuredPrefs.GetBool ("config_autoSpin")) {
        spin = ((Time.time - wheels [0].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
          ((Time.time - wheels [1].GetComponent<Blob> ().groundTouchTime) > timeToAir) &&
          ((Time.time - hull.groundTouchTime) > timeToAir) &&
          ObscuredPrefs.GetBool ("config_spin") && ObscuredPrefs.GetBool ("config_touchInAirToSpin");

      } 
    } 
    if (Input.GetMouseButtonUp (0)) {
      spin = false;
    }


    foreach (GameObject wheel in wheels) {
      // Torque is applied every frame and then decays by 10%, so after the throttle stops it falls
      // to about 35% in 10 frames.
      wheel.GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>().AddTorque(torque);
    }
    torque *= 0.9f;
  }

  public void StopMotor() {
    // If the engine is revving or coasting, drag plays from a matching point and the stop clip is
    // delayed until drag ends; otherwise stop plays at once.
    if ((motorSource.isPlaying && motorSource.clip == soundRunning) || 
      motorSourceRazgon.isPlaying || 
      motorSourceDrag.isPlaying) {
      float timeToPlay = 0;
      if (motorSourceRazgon.isPlaying) {
        // Coming from Razgon, the time left in that clip becomes the drag start offset, the same
        // mapping StartDragSound uses.
        timeToPlay = motorSourceRazgon.clip.length - motorSourceRazgon.time;
        motorSourceRazgon.Stop();
      } else if (motorSourceDrag.isPlaying) {
        // Coming from drag, drag keeps its current position.
        timeToPlay = motorSourceDrag.time;
      }
      motorSourceDrag.volume = 1f;
      motorSourceDrag.clip = soundDrag;
      motorSourceDrag.time = timeToPlay;
      motorSourceDrag.Play();
      motorSource.clip = soundStop;
      motorSource.PlayDelayed(soundDrag.length - timeToPlay);
      motorSource.loop = false;
    } else {
      motorSource.Stop();
      motorSource.clip = soundStop;
      motorSource.Play();
      motorSource.loop = false;
    }
  }

  void StartRazgonSound() {
    CancelInvoke("Start razgon Sound");
    float timeToPlay = 0;
    if ((motorSourceDrag) && (motorSourceRazgon)) {
      motorSourceRazgon.volume = 1f;
      motorSourceDrag.volume = 1f;
      // When drag is audible, the time left in drag sets where Razgon starts, and drag fades out
      // over soundFadeTime.
      if ((motorSourceDrag.isPlaying) && (motorSourceDrag.clip == soundDrag) && (motorSourceDrag.volume == 1f)) {
        timeToPlay = motorSourceDrag.clip.length - motorSourceDrag.time;
        motorSourceDrag.SetScheduledEndTime(AudioSettings.dspTime + soundFadeTime);
        StartCoroutine(CrossFade(motorSourceDrag, motorSourceRazgon, soundFadeTime));
      }
      // If Razgon is already playing, its own position is used instead.
      if ((motorSourceRazgon.isPlaying) && (motorSourceRazgon.clip == soundRazgon) && (motorSourceRazgon.volume == 1f)) {
        timeToPlay = motorSourceRazgon.time;
      }
      motorSourceRazgon.clip = soundRazgon;
      // Only a quarter of the offset is used. Example: 2 s left in drag starts Razgon at 0.5 s.
      motorSourceRazgon.time = timeToPlay * 0.25f;
      motorSourceRazgon.Play();
      Debug.Log("motorSourceRazgon clip - " + motorSourceRazgon.clip);
      motorSource.Stop();
      motorSource.clip = soundRunning;
      // The running loop is scheduled to begin exactly when the Razgon clip finishes.
      motorSource.PlayDelayed(motorSourceRazgon.clip.length - motorSourceRazgon.time);
      motorSource.loop = true;
      motorSource.volume = 1f;
    }
  }

  public void StartDragSound() {
    // Returns while drag is playing, so repeated coasting calls don't restart it.
    if (motorSourceDrag.isPlaying) {
      return;
    }
    motorSourceRazgon.volume = 1f;
    motorSourceDrag.volume = 1f;
    float timeToPlay = 0;
    if ((motorSourceRazgon.isPlaying) && (motorSourceRazgon.clip == soundRazgon)) {
      // The time left in Razgon becomes the drag start offset, so the longer the engine has
      // revved, the shorter the drag. The standby loop is scheduled for when drag ends.
      timeToPlay = motorSourceRazgon.clip.length - motorSourceRazgon.time;
      motorSourceRazgon.SetScheduledEndTime(AudioSettings.dspTime + soundFadeTime);
      StartCoroutine(CrossFade(motorSourceRazgon, motorSourceDrag, soundFadeTime));
    }
    motorSourceDrag.clip = soundDrag;
    motorSourceDrag.time = timeToPlay;
    motorSourceDrag.Play();
    motorSource.Stop();
    motorSource.clip = soundStandBy;
    motorSource.PlayDelayed(motorSourceDrag.clip.length - motorSourceDrag.time);
    motorSource.loop = true;
  }

  public void StartMotor() {
    // Clips are loaded from Resources by name; a clip that fails to load leaves its field null,
    // and later reads of its length would fail.
    soundStart = (AudioClip)Resources.Load("motorStart");
    soundStop = (AudioClip)Resources.Load("motorStop");
    soundRazgon = (AudioClip)Resources.Load("motorRazgon");
    soundDrag = (AudioClip)Resources.Load("motorDrag");
    soundStandBy = (AudioClip)Resources.Load("motorStandBy");
    soundRunning = (AudioClip)Resources.Load("motorRunning");
    motorSource = gameObject.AddComponent<AudioSource>();
    motorSourceRazgon = gameObject.AddComponent<AudioSource>();
    motorSourceDrag = gameObject.AddComponent<AudioSource>();
    hullSource = gameObject.AddComponent<AudioSource>();
    motorSourceRazgon.clip = soundStart;
    motorSourceRazgon.Play();
    motorSource.clip = soundStandBy;
    motorSource.loop = true;
    // Standby starts 0.14 s before the start clip ends, so the two overlap briefly.
    motorSource.PlayDelayed(motorSourceRazgon.clip.length - 0.14f);
    hullSource.rolloffMode = motorSource.rolloffMode = motorSourceRazgon.rolloffMode = motorSourceDrag.rolloffMode = AudioRolloffMode.Linear;
    float pitch = 1;
    motorSource.pitch = pitch;
    motorSourceRazgon.pitch = pitch;
    motorSourceDrag.pitch = pitch;
  }

  IEnumerator Overkeel() {
    yield return new WaitForSeconds(0.15f);
  }

  public void Die() {
    // The dead flag makes sure the soft bodies are changed and OnDie is raised only once.
    if (!dead) {
      foreach (Blob blob in GetComponentsInChildren<Blob>())
      {
        // Each Blob gets pressure 40 and each vertex spring a frequency of 1, softening the
        // wheels.
        blob.pressureDef = 40f;
        foreach (BlobVertex vertex in blob.vertices)
        {
          SpringJoint2D sp = vertex.GetComponent<SpringJoint2D>();
          sp.frequency = 1f;
        }
      }
      dead = true;
      hull.Die();
      OnDie();
    }
  }

  private void WheelTouch (Collision2D collision) {
    spin = false;
    Rigidbody2D hullRb = hull.GetComponent<Rigidbody2D> ();
    if (OnFlip != null) {
      // Example: rotation 10 at the last wheel touch and 400 now gives a difference of 390, which
      // is over 210 but not over 480, so OnFlip(true, 1).
      if (hullRb.rotation - lastRegisteredRot > 210) {
        if (hullRb.rotation - lastRegisteredRot > 480) {
          OnFlip (true, 2);
        } else {
          OnFlip (true, 1);
        }
      }
      if (hullRb.rotation - lastRegisteredRot < -210) {
        if (hullRb.rotation - lastRegisteredRot < -480) {
          OnFlip (false, 2);
        } else {
          OnFlip (false, 1);
        }
      } 
    }
    // Recorded on every wheel touch, even with no listener, so the next comparison covers only the
    // rotation since this landing.
    lastRegisteredRot = hullRb.rotation;
  }

  void OnCollisionEnter2D (Collision2D collision) {
    if (CollisionHappens != null) {
      CollisionHappens (this.gameObject);
    }
    if (collision.gameObject.tag == "ground") {
      
      // Impact strength is the relative velocity along the first contact normal. Above 0.7 the
      // hull flashes red, a Hit effect spawns 1 unit back on z and is destroyed after 0.5 s, and
      // Hit0 plays.
      float relVelocity = Mathf.Abs(Vector2.Dot(collision.relativeVelocity, collision.contacts[0].normal));
      impact = true;
      if (relVelocity > 0.7f) {
        hull.GetComponent<MeshRenderer> ().material.color = new Color (1, 0, 0, 1);
        StartCoroutine ("ReturnToDefColor");
        GameObject pS = (GameObject)Instantiate(Resources.Load("Hit"), collision.contacts[0].point, Quaternion.identity);
        pS.transform.position = pS.transform.position + new Vector3 (0, 0, -1f);
        StartCoroutine(destroyPS(pS));
        hullSource.clip = (AudioClip)Resources.Load("Hit0");
        hullSource.Play();
      }
    }
  }

  /// <summary>
  /// Starts a2, then shifts volume linearly from a1 to a2 over duration seconds, using a1's
  /// starting volume as the level. Example: 0.2 s at 60 fps takes about 12 frames.
  /// </summary>
  IEnumerator CrossFade(AudioSource a1, AudioSource a2, float duration) {
    float v0 = a1.volume;
    a2.Play();
    float t = 0;
    while (t < 1) {
      t = Mathf.Clamp01(t + Time.deltaTime / duration);
      a1.volume = (1 - t) * v0;
      a2.volume = t * v0;
      yield return null;
    }
  }

  IEnumerator ReturnToDefColor () {
    Color currentColor = hull.GetComponent<MeshRenderer> ().material.color;
    // Each frame closes 1/20 of the gap to hullColor until every channel is within 0.01. A channel
    // gap of 1 shrinks by 0.95 per frame and needs about 90 frames.
    while ((Mathf.Abs(currentColor.r - hullColor.r) > 0.01f) || (Mathf.Abs(currentColor.g - hullColor.g) > 0.01f) || (Mathf.Abs(currentColor.b - hullColor.b) > 0.01f)) {
      currentColor = hull.GetComponent<MeshRenderer> ().material.color;
      Color newColor = new Color (currentColor.r + (hullColor.r - currentColor.r) / 20, currentColor.g + (hullColor.g - currentColor.g) / 20, currentColor.b + (hullColor.b - currentColor.b ) / 20, 1f);
      hull.GetComponent<MeshRenderer> ().material.color = newColor;
      yield return null;
    }

  }

  IEnumerator stopPS(GameObject ps) {
    yield return new WaitForSeconds(0.1f);
    ps.GetComponent<ParticleSystem>().Stop();
  }

  IEnumerator destroyPS(GameObject ps) {
    yield return new WaitForSeconds(0.5f);
    Destroy(ps);
  }

  /// <summary>
  /// Hull contact clears spin the same way a wheel contact does, but records no flip.
  /// </summary>
  private void HullTouchesGround (Collision2D collision) {
    spin = false;
  }

  void OnCollisionExit2D (Collision2D collision) {
  }
}
