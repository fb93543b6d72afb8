/*
 * Tracks the animations made through its create methods and its text animations, taking instances
 * from per-type object pools and handing them back when they die. Creators only queue new
 * animations in s_toAdd. update moves that queue and the s_toDelete queue into m_animations before
 * and after ticking, so m_animations is never changed while it is being iterated. A dead animation
 * with a ChainTo name starts its successor on the same owner or at the same spot, with the same
 * angle and radius. Custom-created animations stay out of the lists and belong to their creator
 * until releaseCustom hands them back; initPool registers the pools with PoolManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Rendering;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// All state lives in static fields, so every instance shares the same lists and pools; the
    /// instance methods just operate on that shared state.
    /// </summary>
    public class AnimationManager
    {
        #region Static Pools
        /// <summary>
        /// Initial counts for the pools built with a size; the fade, line, text, subtitle and
        /// translation pools are built without one. bookPoolSize also sets the starting capacity of
        /// m_animations.
        /// </summary>
        private const int bookPoolSize = 128;
        private const int constPoolSize = 1792; // set large, in case a huge number of constant animations needed in level at once
        private const int slidePoolSize = 72;
        private static Pool<BookAnimation> m_bookPool = new Pool<BookAnimation>(
            bookPoolSize,
            p => new BookAnimation());
        private static Pool<SlideAnimation> m_slidePool = new Pool<SlideAnimation>(
            slidePoolSize,
            p => new SlideAnimation());
        private static Pool<ConstantAnimation> m_constPool = new Pool<ConstantAnimation>(
            constPoolSize,
            p => new ConstantAnimation());
        private static Pool<FadeAnimation> m_fadePool = new Pool<FadeAnimation>(
            p => new FadeAnimation());
        private static Pool<LineAnimation> m_linePool = new Pool<LineAnimation>(
            p => new LineAnimation());
        /// <summary>
        /// Each pooled TextAnimation is built with its owning pool and its own GUI component; the
        /// subtitle pool differs only in using a text box component.
        /// </summary>
        private static Pool<TextAnimation> m_textPool = new Pool<TextAnimation>(
            p => new TextAnimation(p, new GUIComponentText()));
        private static Pool<TextAnimation> m_subtitlePool = new Pool<TextAnimation>( // uses separate pool in case more time is required to drain
            p => new TextAnimation(p, new GUIComponentTextBox()));
        private static Pool<TranslationAnimation> m_transPool = new Pool<TranslationAnimation>(
            p => new TranslationAnimation());
        #endregion
        #region Static Members
        /// <summary>
        /// Animations ticked and drawn each frame; the list changes only at the flush points in
        /// update, in remove and in reset.
        /// </summary>
        private static List<Animation> m_animations = new List<Animation>(bookPoolSize);
        /// <summary>
        /// Text animations are kept apart, ticked after the others, and drawn on the foreground
        /// layer only while m_drawTextAnimations is set.
        /// </summary>
        private static List<TextAnimation> m_textAnimations = new List<TextAnimation>(DEFAULT_TEXT_SIZE);
        /// <summary>
        /// Scratch queue of dead animations: update fills it while iterating and drains it
        /// afterward. It is reused for text animations, and it is empty at the end of each update.
        /// </summary>
        private static List<Animation> s_toDelete = new List<Animation>(DEFAULT_SIZE);
        /// <summary>
        /// Pending animations from add; chained successors created inside update land here and join
        /// m_animations at the second flush of the same update.
        /// </summary>
        private static List<Animation> s_toAdd = new List<Animation>(DEFAULT_SIZE);
        private static bool m_drawTextAnimations = true;
        #endregion
        /// <summary>
        /// Registers all eight pools declared above with PoolManager, then calls
        /// SlideAnimation.initPool.
        /// </summary>
        public static void initPool()
        {
            PoolManager.add(m_bookPool);
            PoolManager.add(m_slidePool);
            PoolManager.add(m_constPool);
            PoolManager.add(m_fadePool);
            PoolManager.add(m_linePool);
            PoolManager.add(m_textPool);
            PoolManager.add(m_subtitlePool);
            PoolManager.add(m_transPool);
            SlideAnimation.initPool();
        }
        #region Member Methods
        private const int DEFAULT_SIZE = 128;
        private const int DEFAULT_TEXT_SIZE = 32;
        public AnimationManager() {}
        /// <summary>
        /// Works in phases. It flushes pending adds and deletes, ticks each animation and queues
        /// the dead, and flushes again. Then it ticks the text animations the same way. Deletes go
        /// through remove, which also returns each animation and its child chain to their pools.
        /// </summary>
        public void update(float ticksPerSecond)
        {
            foreach (Animation animation in s_toAdd)
            {
                m_animations.Add(animation);
            }
            s_toAdd.Clear();

            foreach (Animation animation in s_toDelete)
            {
                remove(animation);
            }
            s_toDelete.Clear();

            foreach (Animation animation in m_animations)
            {
                LifeStatus status = animation.update(ticksPerSecond);

                if (status == LifeStatus.DEAD)
                {
                    s_toDelete.Add(animation);
                    // The successor starts where the dead one was: on the same Thing if it was
                    // attached, otherwise at its last location, with its angle and ScaleRadius
                    // carried over. create queues it in s_toAdd instead of touching m_animations
                    // mid-loop.
                    if (animation.Data.ChainTo != null)
                    {
                        Animation chainAnim = null;
                        Thing attachedThing = animation.getAttachedToThing();
                        if (attachedThing != null)
                        {
                            chainAnim = create(animation.Data.ChainTo, attachedThing, animation.getAngle());
                        }
                        else
                        {
                            chainAnim = create(animation.Data.ChainTo, animation.getLocation(), animation.getAngle());
                        }

                        // These create overloads return null for types other than book, slide and
                        // constant, so the radius is copied only when something was made.
                        if (chainAnim != null)
                        {
                            chainAnim.setRadius(animation.ScaleRadius);
                        }
                    }
                }
            }

            // Second flush, so chained successors are listed and the dead are gone before the next
            // draw gathers them.
            foreach (Animation animation in s_toAdd)
            {
                m_animations.Add(animation);
            }
            s_toAdd.Clear();

            foreach (Animation animation in s_toDelete)
            {
                remove(animation);
            }
            s_toDelete.Clear();

            // s_toDelete was just emptied, so everything queued here is a TextAnimation and the
            // cast below holds.
            foreach (TextAnimation animation in m_textAnimations)
            {
                LifeStatus status = animation.update(ticksPerSecond);
                if (status == LifeStatus.DEAD)
                {
                    s_toDelete.Add(animation);
                }
            }
            foreach (Animation animation in s_toDelete)
            {
                removeTextAnimation((TextAnimation)animation);
            }
            s_toDelete.Clear();
        }

        /// <summary>
        /// Only queues the animation; it is not ticked or drawn until update flushes s_toAdd.
        /// </summary>
        private static void add(Animation animation)
        {
            s_toAdd.Add(animation);
        }

        /// <summary>
        /// drawLists is indexed by the DrawLayer value cast to int, so it needs one list per layer.
        /// Hidden text animations still tick in update; only their drawing is skipped here.
        /// </summary>
        public void gatherThingsToDraw(List<Animation>[] drawLists)
        {
            for (int i = 0; i < m_animations.Count; i++)
            {
                var animation = m_animations[i];
                drawLists[(int)animation.DrawLayer].Add(animation);
            }

            if (m_drawTextAnimations)
            {
                foreach (var text in m_textAnimations)
                {
                    drawLists[(int)DrawLayer.FOREGROUND].Add(text);
                }
            }
        }

        /// <summary>
        /// Moves only DECAL-layer animations whose area intersects the shifted rectangle, by the
        /// same amount. Animations still waiting in s_toAdd are not moved.
        /// </summary>
        public static void onGroundShift(Rectangle area, Vector2 amount)
        {
            foreach (var anim in m_animations)
            {
                if (anim.DrawLayer != DrawLayer.DECAL)
                {
                    continue;
                }

                if (anim.getArea().Intersects(area))
                {
                    anim.move(amount);
                }
            }
        }

        public static void hideTextAnimations()
        {
            m_drawTextAnimations = false;
        }

        public static void showTextAnimations()
        {
            m_drawTextAnimations = true;
        }

        /// <summary>
        /// Text and subtitle animations go straight into m_textAnimations instead of through
        /// s_toAdd, and are ticked in the next text pass of update.
        /// </summary>
        public static TextAnimation createTextAnimation(Vector2 location)
        {
            var ret = m_textPool.Fetch();
            ret.init(location);
            m_textAnimations.Add(ret);
            return ret;
        }

        public static TextAnimation createSubtitle(Vector2 location)
        {
            var ret = m_subtitlePool.Fetch();
            ret.init(location);
            m_textAnimations.Add(ret);
            return ret;
        }

        /// <summary>
        /// Line animations join through the pending queue like the named ones; the two overloads
        /// differ only in pinning the ends to fixed points or to Things.
        /// </summary>
        public static LineAnimation createLineAnimation(TextureHandle texture, Vector2 startLocation, Vector2 endLocation, AnimationData data)
        {
            var ret = m_linePool.Fetch();
            ret.init(texture, startLocation, endLocation, data);
            add(ret);
            return ret;
        }

        public static LineAnimation createLineAnimation(TextureHandle texture, Thing startThing, Thing endThing, AnimationData data)
        {
            var ret = m_linePool.Fetch();
            ret.init(texture, startThing, endThing, data);
            add(ret);
            return ret;
        }

        public static TranslationAnimation createTranslationAnimation(Vector2 location, TextureHandle texture)
        {
            var ret = m_transPool.Fetch();
            ret.init(location, texture);
            add(ret);
            return ret;
        }

        /// <summary>
        /// Public entry for animations made by createCustom, which never enter the managed lists.
        /// It disposes the animation and each of its chained children and returns them to their
        /// pools.
        /// </summary>
        public static void releaseCustom(Animation animation)
        {
            release(animation);
        }

        /// <summary>
        /// Walks the ChildAnimation chain, disposing each link and returning it to the pool for its
        /// exact runtime type. Because the check compares GetType, a subclass of a pooled type
        /// matches no branch and is only disposed. ChildAnimation is read after Dispose, so the
        /// link must still be readable then.
        /// </summary>
        private static void release(Animation animation)
        {
            while (animation != null)
            {
                animation.Dispose();
                if (animation.GetType() == typeof(BookAnimation))
                {
                    m_bookPool.Release((animation as BookAnimation));
                }
                else if (animation.GetType() == typeof(ConstantAnimation))
                {
                    m_constPool.Release((animation as ConstantAnimation));
                }
                else if (animation.GetType() == typeof(LineAnimation))
                {
                    m_linePool.Release((animation as LineAnimation));
                }
                else if (animation.GetType() == typeof(SlideAnimation))
                {
                    m_slidePool.Release((animation as SlideAnimation));
                }
                else if (animation.GetType() == typeof(TranslationAnimation))
                {
                    m_transPool.Release((animation as TranslationAnimation));
                }
                else if (animation.GetType() == typeof(TextAnimation))
                {
                    // don't release from here! text animations behave different from the rest - they need to sit around and wait until they are sent to the screen, so we release when they are finished
                }
                else if (animation.GetType() == typeof(FadeAnimation))
                {
                    m_fadePool.Release(animation as FadeAnimation);
                }

                animation = animation.ChildAnimation;
            }
        }

        /// <summary>
        /// Takes the animation out of m_animations and releases it. After this the instance is back
        /// in its pool and a later Fetch can hand it out again.
        /// </summary>
        private static void remove(Animation animation)
        {
            m_animations.Remove(animation);
            release(animation);
        }

        private static void removeTextAnimation(TextAnimation animation)
        {
            m_textAnimations.Remove(animation);
            release(animation);
        }

        /// <summary>
        /// Cancels and releases every tracked animation and text animation, and releases every
        /// pending one, leaving those three lists empty; animations made by createCustom are not
        /// touched.
        /// </summary>
        public void reset()
        {
            foreach (Animation animation in m_animations)
            {
                animation.cancel();
                release(animation);
            }
            m_animations.Clear();

            foreach (Animation animation in s_toAdd)
            {
                release(animation);
            }
            s_toAdd.Clear();

            foreach (TextAnimation text in m_textAnimations)
            {
                text.cancel();
                release(text);
            }
            m_textAnimations.Clear();
        }

        /// <summary>
        /// A null name yields null before any lookup. Otherwise the data's type picks the pool;
        /// types other than BOOK, SLIDE, CONSTANT and CONSTANT_NOUPDATE, RANDOM included, yield
        /// null and fetch nothing.
        /// </summary>
        public static Animation create(string name, Vector2 location, double angle)
        {
            if (name == null)
            {
                return null;
            }

            AnimationData data = GameDataManager.getAnimationData(name);
            if (data.m_type == AnimationType.BOOK)
            {
                var a = m_bookPool.Fetch();
                a.init(data, location, angle);
                add(a);
                return a;
            }
            if (data.m_type == AnimationType.SLIDE)
            {
                var a = m_slidePool.Fetch();
                a.init(data, location, angle);
                add(a);
                return a;
            }
            if (data.m_type == AnimationType.CONSTANT || data.m_type == AnimationType.CONSTANT_NOUPDATE)
            {
                var a = m_constPool.Fetch();
                a.init(data, location, angle);
                add(a);
                return a;
            }
            return null;
        }

        /// <summary>
        /// Same type dispatch as the location overload, but the animation is attached to attachTo.
        /// </summary>
        public static Animation create(string name, Thing attachTo, double angle)
        {
            if (name == null)
            {
                return null;
            }

            AnimationData data = GameDataManager.getAnimationData(name);
            if (data.m_type == AnimationType.BOOK)
            {
                var a = m_bookPool.Fetch();
                a.init(data, attachTo, angle);
                add(a);
                return a;
            }
            if (data.m_type == AnimationType.SLIDE)
            {
                var a = m_slidePool.Fetch();
                a.init(data, attachTo, angle);
                add(a);
                return a;
            }
            if (data.m_type == AnimationType.CONSTANT || data.m_type == AnimationType.CONSTANT_NOUPDATE)
            {
                var a = m_constPool.Fetch();
                a.init(data, attachTo, angle);
                add(a);
                return a;
            }
            return null;
        }

        /// <summary>
        /// For each type, data.AttachToOwner chooses between attaching to owner and placing at
        /// location. RANDOM picks one name from data.Random through RandomMath.RandomInt and
        /// recurses. An empty Random list, or any other type, returns null.
        /// </summary>
        public static Animation create(string name, Thing owner, Vector2 location, double angle)
        {
            if (name == null)
            {
                return null;
            }

            AnimationData data = GameDataManager.getAnimationData(name);
            Animation ret = null;
            if (data.m_type == AnimationType.BOOK)
            {
                if (data.AttachToOwner)
                {
                    var a = m_bookPool.Fetch();
                    a.init(data, owner, angle);
                    ret = a;
                }
                else
                {
                    var a = m_bookPool.Fetch();
                    a.init(data, location, angle);
                    ret = a;
                }
            }
            else if (data.m_type == AnimationType.SLIDE)
            {
                if (data.AttachToOwner)
                {
                    var a = m_slidePool.Fetch();
                    a.init(data, owner, angle);
                    ret = a;
                }
                else
                {
                    var a = m_slidePool.Fetch();
                    a.init(data, location, angle);
                    ret = a;
                }
            }
            else if (data.m_type == AnimationType.CONSTANT || data.m_type == AnimationType.CONSTANT_NOUPDATE)
            {
                if (data.AttachToOwner)
                {
                    var a = m_constPool.Fetch();
                    a.init(data, owner, angle);
                    ret = a;
                }
                else
                {
                    var a = m_constPool.Fetch();
                    a.init(data, location, angle);
                    ret = a;
                }
            }
            else if (data.m_type == AnimationType.RANDOM)
            {
                if (data.Random.Count > 0)
                {
                    int index = RandomMath.RandomInt(data.Random.Count);
                    return create(data.Random[index], owner, location, angle); // don't try to add again
                }
            }
            // The RANDOM branch has already returned, because the inner call queued its own
            // result; only an animation built directly here is queued.
            if (ret != null)
            {
                add(ret);
            }
            return ret;
        }

        /// <summary>
        /// The custom variants fetch and init but never call add, so the manager neither ticks nor
        /// draws the result. The caller drives it and gives it back with releaseCustom, as
        /// BookAnimation and ConstantAnimation do for ChildAnimation.
        /// </summary>
        public static Animation createCustom(string name, Vector2 location, double angle)
        {
            return createCustom(GameDataManager.getAnimationData(name), location, angle);
        }

        public static Animation createCustom(AnimationData data, Vector2 location, double angle)
        {
            if (data.m_type == AnimationType.BOOK)
            {
                var a = m_bookPool.Fetch();
                a.init(data, location, angle);
                return a;
            }
            if (data.m_type == AnimationType.SLIDE)
            {
                var a = m_slidePool.Fetch();
                a.init(data, location, angle);
                return a;
            }
            if (data.m_type == AnimationType.CONSTANT || data.m_type == AnimationType.CONSTANT_NOUPDATE)
            {
                var a = m_constPool.Fetch();
                a.init(data, location, angle);
                return a;
            }
            return null;
        }

        /// <summary>
        /// Unlike the other custom overloads, this one returns null when the looked-up data is
        /// null.
        /// </summary>
        public static Animation createCustom(string name, Thing attachTo, double angle)
        {
            AnimationData data = GameDataManager.getAnimationData(name);
            if (data != null)
            {
                if (data.m_type == AnimationType.BOOK)
                {
                    var a = m_bookPool.Fetch();
                    a.init(data, attachTo, angle);
                    return a;
                }
                if (data.m_type == AnimationType.SLIDE)
                {
                    var a = m_slidePool.Fetch();
                    a.init(data, attachTo, angle);
                    return a;
                }
                if (data.m_type == AnimationType.CONSTANT || data.m_type == AnimationType.CONSTANT_NOUPDATE)
                {
                    var a = m_constPool.Fetch();
                    a.init(data, attachTo, angle);
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Names are compared as strings and owners by reference. Matching active animations are
        /// cancelled but not removed here. In the pending queue only the first match is cancelled
        /// and dropped, and the break ends the foreach right after the list is changed.
        /// </summary>
        public static void cancel(string name, Thing attachedTo)
        {
            foreach (var anim in m_animations)
            {
                if (anim.getName() == name && anim.getAttachedToThing() == attachedTo)
                {
                    anim.cancel();
                }
            }

            foreach (var anim in s_toAdd)
            {
                if (anim.getName() == name && anim.getAttachedToThing() == attachedTo)
                {
                    anim.cancel();
                    s_toAdd.Remove(anim);
                    break;
                }
            }
        }
        #endregion
    }
}
