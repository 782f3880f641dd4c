/*
 * Three addons extend the logic language. Each parse switches on the command in vars[0],
 * prefetches Variables while parsing, and registers a closure through source.def that runs later.
 * Commands it does not know leave source untouched. The random addon also builds sub-blocks with
 * source.gen and runs one of them at execution time.
 */
using UnityEngine;

/// <summary>
/// Add debug capabilities to STRANGELOGIC language
/// </summary>
public class LogicAddonDebug : ILogicAddon {

   public void init() {
   }

   /// <summary>
   /// Arguments are resolved when parsing and read when run; slowmotion defaults to "true", which
   /// sets the time scale to 0.1.
   /// </summary>
   public void parse(LogicItem source , string[] vars) {
      Variable v1=null;
      switch ( vars[0] ) {

         case "debug":
         v1 = Variable.prefetch(vars[1]);
         source.def(()=> {
            Debug.Log(v1.asString());
         });
         break;

         case "breakpoint":
         source.def(UTILS.nothing);
         break;

         case "slowmotion":
         v1 = Variable.prefetch(vars, 1, "true");
         source.def(()=> {
            Time.timeScale = v1.asBool()?0.1f:1;
         });
         break;

         case "d":
         source.def(()=> {
            Debug.LogFormat("[{0:HH:mm:ss}] " , System.DateTime.Now); Debug.Log("**********************" + LevelMap.getLevel().realDistance(TITSPlayer.getPosition() , TITSGame.getMission().getObjectivePosition())); Debug.LogFormat("[{0:HH:mm:ss}] " , System.DateTime.Now);
         });
         break;
      }

   }
}

/// <summary>
/// Extra Logic for TITS
/// </summary>
public class LogicAddonExtra : ILogicAddon {
   public void init() {
   }

   public void parse(LogicItem source , string[] vars) {
      switch ( vars[0] ) {
         case "time":
         // Stores the current time under the name vars[1] when run, not when parsed.
         source.def(()=> GameState.store(vars[1] , UTILS.getNowTime()));
         break;
         case "parameter:apply":
         Variable v = Variable.prefetch(vars[1]);
         source.def(() => GameParameter.apply(v.asString()));
         break;
      }
   }
}

/// <summary>
/// Control randomic decisions on STRANGELOGIC language
/// </summary>
public class LogicAddonRandom : ILogicAddon {

   protected LogicItem source;

   public void init() {
   }

   public void parse(LogicItem source , string[] vars) {
      Variable v1 , v2;
      this.source = source;
      switch ( vars[0] ) {

         // The value form stores one of vars[2..] into vars[1]. For "random.pick x a b c",
         // fetch(3) picks index 0 to 2, mapped to vars[i+2]. The block form treats every token
         // after the command as a block. In both forms fetch(n) must stay within 0 to n-1.
         case "random.pick":
         if ( !Variable.isBlockOrReference(vars[1]) ) {
            source.def(() => {
               int i = RandomManager.fetch(vars.Length - 2);
               GameState.store(vars[1] , Variable.prefetch(vars[i + 2]).asString());
            });
         } else {
            LogicItem[] blocks = new LogicItem[vars.Length - 1];
            for ( int z = 0 ; z < blocks.Length ; z++ ) {
               blocks[z] = source.gen(this , vars[z+1]);
            }
            source.def(()=> {
               int i = RandomManager.fetch(vars.Length - 1);
               LogicItem.process(blocks[i]);
            });
         }
         break;

         // The chance is a percentage, so 25 becomes 0.25. A block argument runs that block with
         // chance vars[1]; any other argument stores a random bool with chance vars[2] under
         // vars[1].
         case "random":
         v2 = Variable.prefetch(vars , 2);
         if ( v2.isBlockOrReference() ) {
            LogicItem lia = source.gen(this , v2.asString());
            v1 = Variable.prefetch(vars[1]);
            source.def(() => random(v1.asFloat() , lia));
         } else {
            source.def(() => GameState.store(vars[1] , RandomManager.fetchbool(v2.asFloat() / 100)));
         }
         break;

         // With no argument the generator is reseeded without an explicit seed; otherwise the
         // argument is the seed.
         case "random.seed":
         v2 = Variable.prefetch(vars , 1);
         if ( v2.isVoid() ) {
            source.def(() => RandomManager.seed());
         } else {
            source.def(()=> RandomManager.seed(v2.asInt()));
         }
         break;

         // With a single bound the range starts at 0. With bounds 2 and 5, a draw of 0.5 stores
         // 0.5 * 3 + 2 = 3.5.
         case "random.floatrange":
         v1 = Variable.prefetch(vars , 2);
         v2 = Variable.prefetch(vars , 3);
         if ( v2.isNull() ) {
            v2 = v1;
            v1 = Variable.prefetch("0");
         }
         source.def(() => GameState.store(vars[1] , RandomManager.fetch() * ( v2.asFloat() - v1.asFloat() ) + v1.asFloat()));
         break;
      }

   }

   /// <summary>
   /// Runs the block with probability p percent.
   /// </summary>
   private void random(float p , LogicItem lia) {
      if ( RandomManager.fetchbool(p / 100) ) {
         LogicItem.process(lia);
      }
   }
}
