/*
 * Sends HTTP requests with Unity's WWW, each from its own temporary GameObject whose coroutine
 * fires the request, parses the JSON reply with SimpleJSON and passes it to callbacks.
 * WWWFormWithChecksum records each field both in a WWWForm and in a query-style string, and sends
 * the MD5 of that string plus a shared secret as a header. Posts that show network alerts share a
 * static queue: a failed one stays queued, and the next finished post calls CheckResumePosting to
 * send the head again. A seeded Lehmer random generator and small position holders complete the
 * file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using SimpleJSON;

public class PosDir
{
    public Vector3 pos;
    public Vector3 dir;
    /// <summary>
    /// The constructor leaves this at false.
    /// </summary>
    public bool didCollide;
    public PosDir(Vector3 pos, Vector3 dir)
    {
        this.pos = pos;
        this.dir = dir;
    }
}

public class PolePos
{
    public Vector3 pos;
    public Vector3 axis;
    public float height;
    public float radius;

    public PolePos(Vector3 pos, Vector3 axis, float height, float radius)
    {
        this.pos = pos;
        this.axis = axis;
        this.height = height;
        this.radius = radius;
    }
}
public class RSPostServer : MonoBehaviour
{
    public enum State
    {
        idle,
        posting,
        failed
    }
    /// <summary>
    /// Goes to posting as the request starts, and to failed only on an error while showNetworkAlert
    /// is set.
    /// </summary>
    public State state = State.idle;
    public string url;
    public WWWFormWithChecksum form;
    public WWWForm form2;
    public System.Action<JSONNode, WWW, WWWFormWithChecksum> SuccessAction;
    public System.Action<WWW, WWWFormWithChecksum> FailAction;
    public bool showNetworkAlert = true;
    public System.Action<JSONNode, WWW, WWWForm> SuccessAction2;
    public System.Action<WWW, WWWForm> FailAction2;

    public static string secret = "YOUR_CHECKSUM_SECRET";
    /// <summary>
    /// Holds alerting posts that are waiting or have failed; only index 0 is ever restarted.
    /// </summary>
    public static List<RSPostServer> queue = new List<RSPostServer>();

    public static void Post(string url, WWWFormWithChecksum form, bool showNetworkAlert = true)
    {
        RSPostServer serv = new GameObject("Post").AddComponent<RSPostServer>();
        serv.url = url;
        serv.form = form;
        serv.showNetworkAlert = showNetworkAlert;
        AddPost(serv);
    }

    public static void Post(string url, WWWFormWithChecksum form, System.Action<JSONNode, WWW, WWWFormWithChecksum> SuccessAction, System.Action<WWW, WWWFormWithChecksum> FailAction = null, bool showNetworkAlert = false)
    {
        RSPostServer serv = new GameObject("Post").AddComponent<RSPostServer>();
        serv.url = url;
        serv.form = form;
        serv.SuccessAction = SuccessAction;
        serv.FailAction = FailAction;
        serv.showNetworkAlert = showNetworkAlert;
        AddPost(serv);
    }

    public static void AddPost(RSPostServer post)
    {
        // Posts go out at once when nothing is queued or they show no alert; otherwise they wait
        // until CheckResumePosting reaches them at the head.
        if (queue.Count == 0 || !post.showNetworkAlert)
        {
            post.Post();
            return;
        }
        queue.Add(post);
    }

    public static void CheckResumePosting()
    {
        // A head whose request is still in flight is skipped, so it is not started a second time.
        if (queue.Count > 0 && queue[0].state != State.posting)
        {
            queue[0].Post();
            return;
        }
    }

    public void Post()
    {
        StartCoroutine(PostCR());
    }

    IEnumerator PostCR()
    {
        Debug.Log("<color=#000055>RSPOSTServer->Post: " + url + (form != null ? form.GetDebugURL() : "") + "</color>\n\n");
        WWW www = null;
        if (form != null)
        {
            www = new WWW(url, form.GetData(), form.GetHeaders());
        }
        else
        {
            www = new WWW(url);
        }
        state = State.posting;
        yield return www;

        // Errors on posts without alerts fall through to OnPostResult so FailAction sees them;
        // with alerts the post stays queued and its GameObject is kept for a retry.
        if (!string.IsNullOrEmpty(www.error) && showNetworkAlert)
        {
            Debug.Log("<color=#770000>RSPOSTServer->Post: " + url + (form != null ? form.GetDebugURL() : "") + "</color>\nFailed with error:" + www.error);
            state = State.failed;
            if (!queue.Contains(this))
            {
                queue.Add(this);
            }
            yield return new WaitForSeconds(1);
            www.Dispose();
            yield break;
        }

        OnPostResult(www, form, SuccessAction, FailAction);
        www.Dispose();
        // Every copy is removed before the next queued post is resumed and this GameObject is
        // destroyed.
        while (queue.Contains(this))
        {
            queue.Remove(this);
        }
        CheckResumePosting();
        Destroy(gameObject);
    }

    public void OnPostResult(WWW www, WWWFormWithChecksum form, System.Action<JSONNode, WWW, WWWFormWithChecksum> SuccessAction, System.Action<WWW, WWWFormWithChecksum> FailAction)
    {
        // On error only FailAction runs. On success the trimmed text is parsed and handed to
        // SuccessAction with the WWW and the form.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("<color=#550000>RSPOSTServer->Result from " + www.url + "</color>: " + www.error.Trim() + "\n\n");
            if (FailAction != null)
            {
                FailAction(www, form);
                return;
            }
        }
        else
        {
            Debug.Log("<color=#005500>RSPOSTServer->Result from " + www.url + (form != null ? form.GetDebugURL() : "") + "</color>: \n\n" + www.text.Trim() + "\n");
            JSONNode jn = JSON.Parse(www.text.Trim());
            if (SuccessAction != null)
            {
                SuccessAction(jn, www, form);
            }
        }
    }
}

public class RSRandom
{
    /// <summary>
    /// SetSeed turns 0 into 1, because a zero seed would stay zero on every step.
    /// </summary>
    private static uint seed = 1;

    public static int Random(int n)
    {
        // The fraction is scaled to n+1 slots and floored; for n=5 a draw of 0.5 gives
        // floor(3.0)=3.
        return Mathf.FloorToInt(NextDouble() * (n + 1));
    }

    public static float Value(float n = 1)
    {
        return NextDouble() * n;
    }

    public static int Range(int min, int max, bool include = false)
    {
        // max is excluded unless include adds a slot; min=2, max=5 gives 3 slots, and a draw of
        // 0.9 gives floor(2.7)+2=4.
        return Mathf.FloorToInt(NextDouble() * (max - min + (include ? 1 : 0))) + min;
    }

    public static void SetSeed(int newSeed)
    {
        SetSeed((uint)newSeed);
    }

    public static void SetSeed(uint newSeed)
    {
        if (newSeed == 0)
        {
            newSeed = 1;
        }
        seed = newSeed;
        // The seed is advanced once here, so from seed 1 the stored state becomes 16807 and the
        // next draw uses 282475249.
        Generate();
    }

    public static uint GetSeed()
    {
        return seed;
    }

    private static uint NextInt()
    {
        return Generate();
    }

    private static float NextDouble()
    {
        return Generate() / 2147483647.0f;
    }

    private static uint Generate()
    {
        // The product is taken in ulong because seed times 16807 can exceed uint before the
        // modulus.
        return seed = (uint)((ulong)seed * 16807 % 2147483647);
    }

    public static int WeightedRandom(int min, int max, float gamma)
    {
        int range = max - min + 1;
        // A gamma above 1 pushes results toward min; with min=0, max=9, gamma=2, a draw of 0.5
        // gives floor(0.25*10)=2.
        return Mathf.FloorToInt(min + Mathf.Pow(Value(1f), gamma) * range);
    }
}

public class WWWFormWithChecksum
{
    /// <summary>
    /// fields answers value lookups, while urlParams keeps every field in call order for the
    /// checksum.
    /// </summary>
    private JSONNode fields;
    private string urlParams;
    private WWWForm wwwForm;

    public WWWFormWithChecksum()
    {
        wwwForm = new WWWForm();
        fields = JSON.Parse("{}");
        urlParams = "";
    }

    public void AddBinaryData(string fieldName, byte[] bytes, string fileName, string mimeType)
    {
        wwwForm.AddBinaryData(fieldName, bytes, fileName, mimeType);
    }

    public void AddField(string fieldName, string value)
    {
        wwwForm.AddField(fieldName, value);
        fields[(fieldName)] = value;
        if (urlParams.Length > 0)
        {
            urlParams += "&";
        }
        // Values are appended as-is, so the order of AddField calls changes the checksum, and a
        // repeated name appears twice here but only once, with its last value, in fields.
        urlParams += (fieldName + "=" + value);
    }

    public void AddField(string fieldName, int value)
    {
        wwwForm.AddField(fieldName, value);
        fields[(fieldName)] = value;
        if (urlParams.Length > 0)
        {
            urlParams += "&";
        }
        urlParams += (fieldName + "=" + value);
    }

    public Dictionary<string, string> GetHeaders()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("Content-Type", "application/json");
        // Binary data added through AddBinaryData is not part of the checksum.
        dic.Add("RSchksum", MD5Tool.md5(urlParams + RSPostServer.secret));
        return dic;
    }

    private string GetFieldsAsParamString()
    {
        string ret = "";
        ret += fields.ToString();
        return ret;
    }

    public byte[] GetData()
    {
        return wwwForm.data;
    }

    public string GetFieldStringValue(string fieldName)
    {
        return (string)fields[(fieldName)];
    }

    public int GetFieldIntValue(string fieldName)
    {
        // Reads the stored JSON value through SimpleJSON's AsInt, so fields added with either
        // AddField overload can be read as numbers.
        return fields[(fieldName)].AsInt;
    }

    private object GetFieldValue(string fieldName)
    {
        return fields[(fieldName)];
    }

    public string GetDebugURL()
    {
        return "?" + urlParams;
    }
}

[System.Serializable]
public class Field
{
    public string fieldName;
    public object value;
    public Field(string fieldName, object value)
    {
        this.fieldName = fieldName;
        this.value = value;
    }

    /// <summary>
    /// Returns an empty string whatever fieldName and value hold.
    /// </summary>
    public override string ToString()
    {
        return "";
    }
}
