using UnityEngine;
using UnityEngine.SocialPlatforms;
