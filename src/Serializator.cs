/*
 * Keeps a serialized identifier string on its GameObject; other code can read it through guid, but
 * only this class can set it.
 */
using UnityEngine;

[ExecuteAlways]
public class Serializator : MonoBehaviour
{
    public string guid { get { return _guid; } private set { _guid = value; } }
    [SerializeField] private string _guid;

    private const string DuplicateCommand = "Duplicate";
    private const string PasteCommand = "Paste";
}
