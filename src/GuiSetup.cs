/*
 * Holds an editable asset description of a GUI as a tree of element records and turns it into live
 * GuiElement objects. InstantiateTree walks the tree depth first from Root. For each node it
 * copies layout fields, builds the content chosen by contentType and attaches the children. It
 * then creates the optional behaviour by reflection and fills its properties from paired key and
 * value lists. SerializedGuiProperty carries those values through serialization with one typed
 * field per supported kind, and the Clone methods copy records so a duplicate can be edited apart
 * from its source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class GuiSetup : ScriptableObject
{
    public enum ContentType
    {
        None,
        Texture,
        Text,
        ScalableBorderTexture
    };

    /// <summary>
    /// One node of the tree. behaviourKeys and behaviourValues are parallel lists: the value at
    /// index i belongs to the property named at index i.
    /// </summary>
    [Serializable]
    public sealed class _Element : ICloneable
    {
        public string name = "Empty";
        public Vector2 pos;
        public Vector2 size = Vector2.one;
        public Vector2 align;
        public float angle;
        public int z;
        public bool visible = true;
        public bool wantsMouseEvents = true;
        public GuiElementResizeMode resizeMode;
        public string behaviourName;
        public List<string> behaviourKeys = new List<string>();
        public List<SerializedGuiProperty> behaviourValues = new List<SerializedGuiProperty>();
        public byte[] serializedBehaviourValues;
        public ContentType contentType;
        public _TextGuiContent textContent;
        public _TextureGuiContent textureContent;
        public _ScalableTextureGuiContent scalableTextureContent;
        public List<_Element> children;

        internal _Element Duplicate()
        {
            return (Clone() as _Element);
        }

        /// <summary>
        /// Every list is rebuilt, so adding or removing entries in the copy leaves the source
        /// untouched. Property values and children are cloned one by one, the children recursively
        /// through Duplicate, giving a copy of the whole subtree.
        /// </summary>
        public object Clone()
        {
            _Element clone = new _Element();
            clone.name = name;
            clone.pos = pos;
            clone.size = size;
            clone.align = align;
            clone.angle = angle;
            clone.z = z;
            clone.visible = visible;
            clone.wantsMouseEvents = wantsMouseEvents;
            clone.resizeMode = resizeMode;
            clone.behaviourName = behaviourName;
            clone.behaviourKeys = new List<string>();
            foreach (string s in behaviourKeys)
            {
                clone.behaviourKeys.Add(s);
            }
            clone.behaviourValues = new List<SerializedGuiProperty>();
            foreach (var p in behaviourValues)
            {
                clone.behaviourValues.Add(p.Clone() as SerializedGuiProperty);
            }
            clone.contentType = contentType;
            // All three content records are copied whatever contentType says, so a clone keeps the
            // settings of inactive content kinds as well; the fonts, materials and textures inside
            // them stay shared references.
            clone.textContent = (textContent.Clone()) as _TextGuiContent;
            clone.textureContent = (textureContent.Clone()) as _TextureGuiContent;
            clone.scalableTextureContent = (scalableTextureContent.Clone()) as _ScalableTextureGuiContent;
            clone.children = new List<_Element>();
            foreach (var p in children)
            {
                clone.children.Add(p.Duplicate());
            }
            return clone;
        }
    }
    
    /// <summary>
    /// Stores one value in the field for its kind and leaves the others at their defaults, so one
    /// serializable class can carry any supported kind.
    /// </summary>
    [Serializable]
    public sealed class SerializedGuiProperty : ICloneable
    {
        public float Float;
        public int Int;
        public bool Bool;
        public Vector2 Vector2;
        public Vector3 Vector3;
        public Vector4 Vector4;
        public Rect Rect;
        public UnityEngine.Object Object;
        public Color Color;
        public string String;

        public SerializedGuiProperty()
        {
        }

        /// <summary>
        /// The runtime type must match exactly, except that any UnityEngine.Object subclass goes to
        /// Object. A value of another type, such as a double, leaves every field at its default,
        /// while a boxed 3 sets Int to 3.
        /// </summary>
        internal SerializedGuiProperty(object value)
        {
            // Null stores nothing, so GetValue later returns defaults, for example 0 for int or
            // null for string.
            if (value == null) return;
            var type = value.GetType();
            if (Reflection.IsSubclassOf(type, typeof(UnityEngine.Object)))
            {
                Object = value as UnityEngine.Object;
            }
            else if (type == typeof(int))
            {
                Int = (int)value;
            }
            else if (type == typeof(float))
            {
                Float = (float)value;
            }
            else if (type == typeof(bool))
            {
                Bool = (bool)value;
            }
            else if (type == typeof(string))
            {
                String = value as string;
            }
            else if (type == typeof(Vector2))
            {
                Vector2 = (Vector2)value;
            }
            else if (type == typeof(Vector3))
            {
                Vector3 = (Vector3)value;
            }
            else if (type == typeof(Vector4))
            {
                Vector4 = (Vector4)value;
            }
            else if (type == typeof(Rect))
            {
                Rect = (Rect)value;
            }
        }

        /// <summary>
        /// The caller picks the field by passing the target property's type, so the value comes
        /// back boxed as the kind the property expects. A type that no branch names returns null.
        /// </summary>
        internal object GetValue(Type type)
        {
            // Checked first, so any engine object type such as Texture2D reads Object.
            if (Reflection.IsSubclassOf(type, typeof(UnityEngine.Object)))
            {
                return Object;
            }
            else if (type == typeof(int))
            {
                return Int;
            }
            else if (type == typeof(float))
            {
                return Float;
            }
            else if (type == typeof(bool))
            {
                return Bool;
            }
            else if (type == typeof(string))
            {
                return String;
            }
            else if (type == typeof(Vector2))
            {
                return Vector2;
            }
            else if (type == typeof(Vector3))
            {
                return Vector3;
            }
            else if (type == typeof(Vector4))
            {
                return Vector4;
            }
            else if (type == typeof(Rect))
            {
                return Rect;
            }
            return null;
        }

        /// <summary>
        /// Copies each field. Object is a reference, so both copies point at the same engine
        /// object.
        /// </summary>
        public object Clone()
        {
            return new SerializedGuiProperty()
            {
                Float = Float,
                Int = Int,
                Bool = Bool,
                Vector2 = Vector2,
                Vector3 = Vector3,
                Vector4 = Vector4,
                Rect = Rect,
                Object = Object,
                Color = Color,
                String = String
            };
        }
    }

    /// <summary>
    /// Text settings that instantiateContent reads when contentType is Text.
    /// </summary>
    [Serializable]
    public sealed class _TextGuiContent : ICloneable
    {
        public Font font;
        public float textSize = 1;
        public GuiTextAlignments alignments = GuiTextAlignments.Middle;
        public Color color = Color.white;
        public string text = string.Empty;

        public object Clone()
        {
            return new _TextGuiContent()
            {
                font = font,
                textSize = textSize,
                alignments = alignments,
                color = color,
                text = text
            };
        }
    }

    /// <summary>
    /// Texture settings; instantiateContent hands material to the content's BorderMaterial.
    /// </summary>
    [Serializable]
    public sealed class _TextureGuiContent : ICloneable
    {
        public Material material;
        public Texture2D texture;
        public Rect rect;
        public Color color = Color.white;
        public bool colorEnable = true;

        public object Clone()
        {
            return new _TextureGuiContent()
            {
                material = material,
                texture = texture,
                rect = rect,
                color = color,
                colorEnable = colorEnable
            };
        }
    }
    
    /// <summary>
    /// Settings for a bordered texture. instantiateContent passes every field unchanged to
    /// ScalableTextureGuiContent.
    /// </summary>
    [Serializable]
    public sealed class _ScalableTextureGuiContent : ICloneable
    {
        public Material borderMaterial;
        public Material fillMaterial;
        public Texture2D texture;

        //Texture coordinate positions for the border
        public float leftBorderWidthTex;
        public float rightBorderWidthTex;
        public float topBorderHeightTex;
        public float bottomBorderHeightTex;
        public float borderVerticalRepeatTex;
        public float borderHorizontalRepeatTex;
        public bool horizontalStretch;
        //Texture coordinate positions for fill
        public float fillVerticalRepeatTex;
        public float fillHorizontalRepeatTex;
        //Positions for borders
        public Vector2 leftBorderPosTex;
        public Vector2 rightBorderPosTex;
        public Vector2 topBorderPosTex;
        public Vector2 bottomBorderPosTex;
        public Vector2 topLeftCornerPosTex;
        public Vector2 topRightCornerPosTex;
        public Vector2 bottomLeftCornerPosTex;
        public Vector2 bottomRightCornerPosTex;
        public Vector2 fillPosTex;
        public float leftBorderWidth;

        public object Clone()
        {
            return new _ScalableTextureGuiContent()
            {
                borderMaterial = borderMaterial,
                fillMaterial = fillMaterial,
                texture = texture,
                leftBorderWidthTex = leftBorderWidthTex,
                rightBorderWidthTex = rightBorderWidthTex,
                topBorderHeightTex = topBorderHeightTex,
                bottomBorderHeightTex = bottomBorderHeightTex,
                borderVerticalRepeatTex = borderVerticalRepeatTex,
                borderHorizontalRepeatTex = borderHorizontalRepeatTex,
                fillVerticalRepeatTex = fillVerticalRepeatTex,
                fillHorizontalRepeatTex = fillHorizontalRepeatTex,
                leftBorderPosTex = leftBorderPosTex,
                rightBorderPosTex = rightBorderPosTex,
                topBorderPosTex = topBorderPosTex,
                bottomBorderPosTex = bottomBorderPosTex,
                topLeftCornerPosTex = topLeftCornerPosTex,
                topRightCornerPosTex = topRightCornerPosTex,
                bottomLeftCornerPosTex = bottomLeftCornerPosTex,
                bottomRightCornerPosTex = bottomRightCornerPosTex,
                fillPosTex = fillPosTex,
                horizontalStretch = horizontalStretch,
                leftBorderWidth = leftBorderWidth
            };
        }
    }

    /// <summary>
    /// Top of the tree; InstantiateTree starts here.
    /// </summary>
    public _Element Root;

    /// <summary>
    /// A fresh map is made on each call, so names from earlier calls are never mixed in.
    /// </summary>
    internal GuiElement InstantiateTree(out Dictionary<string, GuiElement> namedElements)
    {
        namedElements = new Dictionary<string, GuiElement>();
        return instantiateTree(Root, namedElements);
    }

    /// <summary>
    /// Returns the built element so the caller can add it to its parent; the recursion ends at
    /// nodes with no children.
    /// </summary>
    private GuiElement instantiateTree(_Element forElement, Dictionary<string, GuiElement> namedElements)
    {
        var behaviour = new GuiElement()
        {
            PositionRelParent = forElement.pos,
            SizeRelParent = forElement.size,
            Z = forElement.z,
            AlignmentPointLocal = forElement.align,
            Name = forElement.name,
            AngleDegrees = forElement.angle,
            Visible = forElement.visible,
            WantsMouseEvents = forElement.wantsMouseEvents,
            ResizeMode = forElement.resizeMode
        };

        behaviour.Content = instantiateContent(forElement);

        // Children are built and attached before this node's behaviour starts. OnStart therefore
        // sees the whole subtree, whose own behaviours have already started.
        foreach (var child in forElement.children)
        {
            behaviour.AddChild(instantiateTree(child, namedElements));
        }

        if (!String.IsNullOrEmpty(forElement.behaviourName))
        {
            // The stored name must resolve through Type.GetType, and the type needs a constructor
            // taking the GuiElement, because that is its one argument.
            Type behaviourType = Type.GetType(forElement.behaviourName);
            var obj = Activator.CreateInstance(behaviourType, behaviour) as GuiBehaviour;
            for (int i=0; i < forElement.behaviourKeys.Count; ++i)
            {
                // Keys that name no property on the type are skipped; the rest get the stored
                // value read for the property's type.
                var prop = Reflection.GetProperty(behaviourType, forElement.behaviourKeys[i]);
                if (prop != null)
                    prop.SetValue(obj, forElement.behaviourValues[i].GetValue(prop.PropertyType), null);
            }
            behaviour.SetBehaviour(obj);
            obj.OnStart();
        }
        
        // Names are recorded after the children, so when names repeat the last one written wins. A
        // parent replaces a child of the same name, and a later sibling replaces an earlier one.
        // Records keep the name "Empty" unless renamed, so such nodes share that key.
        if (!String.IsNullOrEmpty(forElement.name))
        {
            namedElements[forElement.name] = behaviour;
        }
        return behaviour;
    }

    /// <summary>
    /// Only the record that matches contentType is read. None leaves content null, so the element
    /// gets no content.
    /// </summary>
    private GuiContent instantiateContent(_Element forElement)
    {
        GuiContent content = null;
        switch(forElement.contentType)
        {
            case ContentType.Texture: 
                content = new TextureGuiContent() {
                    BorderMaterial = forElement.textureContent.material,
                    Texture = forElement.textureContent.texture,
                    TexRect = forElement.textureContent.rect,

                    Color = forElement.textureContent.color,
                    ColorEnable = forElement.textureContent.colorEnable
                }; 
                break;
            case ContentType.Text:  
                content = new TextGuiContent() { 
                    Alignments = forElement.textContent.alignments, 
                    Font = forElement.textContent.font,
                    TextSize = forElement.textContent.textSize,
                    Color = forElement.textContent.color,
                    Text = forElement.textContent.text
                }; 
                break;
            case ContentType.ScalableBorderTexture:
                content = new ScalableTextureGuiContent()
                {
                    BorderMaterial = forElement.scalableTextureContent.borderMaterial,
                    FillMaterial = forElement.scalableTextureContent.fillMaterial,
                    Texture = forElement.scalableTextureContent.texture,
                    HorizontalStretch = forElement.scalableTextureContent.horizontalStretch,
                    TopLeftCornerPosTex = forElement.scalableTextureContent.topLeftCornerPosTex,
                    TopRightCornerPosTex = forElement.scalableTextureContent.topRightCornerPosTex,
                    BottomLeftCornerPosTex = forElement.scalableTextureContent.bottomLeftCornerPosTex,
                    BottomRightCornerPosTex = forElement.scalableTextureContent.bottomRightCornerPosTex,
                    BorderVerticalRepeatTex = forElement.scalableTextureContent.borderVerticalRepeatTex,
                    BorderHorizontalRepeatTex = forElement.scalableTextureContent.borderHorizontalRepeatTex,
                    LeftBorderWidthTex = forElement.scalableTextureContent.leftBorderWidthTex,
                    RightBorderWidthTex = forElement.scalableTextureContent.rightBorderWidthTex,
                    TopBorderHeightTex = forElement.scalableTextureContent.topBorderHeightTex,
                    BottomBorderHeightTex = forElement.scalableTextureContent.bottomBorderHeightTex,
                    LeftBorderPosTex = forElement.scalableTextureContent.leftBorderPosTex,
                    RightBorderPosTex = forElement.scalableTextureContent.rightBorderPosTex,
                    TopBorderPosTex = forElement.scalableTextureContent.topBorderPosTex,
                    BottomBorderPosTex = forElement.scalableTextureContent.bottomBorderPosTex,
                    FillPosTex = forElement.scalableTextureContent.fillPosTex,
                    FillHorizontalRepeatTex = forElement.scalableTextureContent.fillHorizontalRepeatTex,
                    FillVerticalRepeatTex = forElement.scalableTextureContent.fillVerticalRepeatTex,
                    LeftBorderWidth = forElement.scalableTextureContent.leftBorderWidth
                };
                break;
        }
        return content;
        
    }
}
